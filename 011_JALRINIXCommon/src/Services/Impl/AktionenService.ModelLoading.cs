using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService: IAktionenService
    {
        public AktionsModel GetFullDataFor(AktionenSessionPoco session)
        {
            var kontrakte = _kontraktDao.FindByFKeyZuAktionenSession(session).ToList();

            var mgs = _mischgruppeDao.FindByFKeyZuAktionenSession(session).ToList();

            var mgsPerKontrakt =
                mgs.GroupBy(x => x.ZuKontrakt, KontraktPoco.KeyEqComparer)
                    .ToDictionary(x => x.Key, x => x.ToList(), KontraktPoco.KeyEqComparer);

            var kps = _kontrakPositionDao.FindByFKeyZuAktionenSession(session).ToList();

            var kpsPerPzn = kps.GroupBy(x=>x.PZN).ToDictionary(x=>x.Key, x=>x.ToList());

            var kpsPerKontrakt =
                kps.GroupBy(x => x.ZuKontrakt, KontraktPoco.KeyEqComparer)
                    .ToDictionary(x => x.Key, x => x.ToList(), KontraktPoco.KeyEqComparer);

            var produktVerknuepfung = GetProduktVerknuepfungen(session);
            var produktVerknuepfungLookup =
                produktVerknuepfung.GroupBy(r => (r.PZN, r.Satzart)).ToDictionary(r => r.Key, r => r.ToList());


            //Eine lokale Auftragsliste führen, damit niemand auch nur die kleinste Möglichkeit hat, an der
            //persistierenden aktionenAuftraege zu drehen ;)
            var auftraege = _aktionenAuftragDao.FindByFKeyZuAktionenSession(session)
                .OrderBy(a => a.BelegDatum)
                .ThenBy(a => a.BelegNummer)
                .ThenBy(a => a.BelegPositionNummer)
                .ToList();

            var auftragsRabatte =
                _aktionenAuftragRabattDao.FindByFKeyZuAktionenSession(session).ToList();

            // Ids continue above the highest stored id, so synthetic orders and discounts cannot
            // clash with stored ones; for an empty list they start at 1.
            int nextAuftragId = auftraege.Any() ? auftraege.Max(a => a.Id) + 1 : 1;
            int nextRabattId = auftragsRabatte.Any() ? auftragsRabatte.Max(r => r.Id) + 1 : 1;

            // Auftragssynthesizing um globale Konditionen zuordnen zu können.
            foreach (var kpGroup in kpsPerPzn)
            {
                // One synthetic order per PZN lets conditions that are not tied to a real order
                // still be assigned; the maximum BelegDatum sorts it after every real order.
                var syntesisAuftrag = new AktionenAuftragPoco()
                {
                    Id = nextAuftragId++,
                    BelegNummer = "OnlyForSession", //Wichtig für Gruppierung in UI
                    OnlyForSession = true,
                    PZN = kpGroup.Key,
                    BelegDatum = DateTime.MaxValue
                };

                auftraege.Add(syntesisAuftrag);

                foreach (var kp in kpGroup.Value)
                {
                    // Each position with this PZN gets one session-only discount that points to
                    // the synthetic order by key only; the reference is replaced by the loaded
                    // instance below.
                    auftragsRabatte.Add(
                        new AktionenAuftragRabattPoco()
                        {
                            Id = nextRabattId++,
                            OnlyForSession = true,
                            ZuKontraktPosition = new KontraktPositionPoco()
                            {
                                Id = kp.Id,
                                IsKeyOnly = true
                            },
                            ZuKontrakt = kp.ZuKontrakt.Copy(),
                            ZuAktionenAuftrag = new AktionenAuftragPoco()
                            {
                                Id = syntesisAuftrag.Id,
                                IsKeyOnly = true
                            }
                        });
                }
            }

            // The set compares by key, so TryGetValue can swap key-only references for the loaded
            // order instances.
            var auftrageLookup =
                ImmutableHashSet.ToImmutableHashSet(auftraege, AktionenAuftragPoco.KeyEqComparer);

            // This lookup is built before the references are resolved; its keys are the key-only
            // or loaded order instances as read, matched by key.
            var auftragsRabatteLookup =
                auftragsRabatte.GroupBy(a => a.ZuAktionenAuftrag, AktionenAuftragPoco.KeyEqComparer).ToImmutableDictionary(
                    a => a.Key,
                    a => a.ToImmutableList(), AktionenAuftragPoco.KeyEqComparer);

            foreach (var auftragsRabatt in auftragsRabatte)
            {
                if(auftrageLookup.TryGetValue(auftragsRabatt.ZuAktionenAuftrag, out var auftrag))
                {
                    auftragsRabatt.ZuAktionenAuftrag = auftrag;
                }
                else
                {
                    // An unresolved discount keeps its key-only order, so the sort by BelegDatum
                    // below uses that stub's values.
                    _logger.LogError(
                        $"AuftragRabatt: {auftragsRabatt.Id} Auftrag: {auftragsRabatt.ZuAktionenAuftrag.Id} - Auftrag für Zuordnung muss existieren!");
                }
            }
            
            // Discounts per contract and per position are ordered like the orders themselves:
            // document date, number, then position number.
            var auftragsRabatteLookupKontrakt =
                auftragsRabatte.GroupBy(a => a.ZuKontrakt, KontraktPoco.KeyEqComparer).ToImmutableDictionary(
                    a => a.Key,
                    a => a.OrderBy(s=>s.ZuAktionenAuftrag.BelegDatum)
                        .ThenBy(s=>s.ZuAktionenAuftrag.BelegNummer)
                        .ThenBy(s => s.ZuAktionenAuftrag.BelegPositionNummer)
                        .ToImmutableList(), KontraktPoco.KeyEqComparer);

            var auftragsRabatteLookupKontraktPos =
                auftragsRabatte.GroupBy(a => a.ZuKontraktPosition, KontraktPositionPoco.KeyEqComparer).ToDictionary(
                    a => a.Key,
                    a => a.OrderBy(s => s.ZuAktionenAuftrag.BelegDatum)
                        .ThenBy(s => s.ZuAktionenAuftrag.BelegNummer)
                        .ThenBy(s => s.ZuAktionenAuftrag.BelegPositionNummer)
                        .ToImmutableList(), KontraktPositionPoco.KeyEqComparer);

            foreach (var k in kontrakte)
            {
                k.ZuAktionenSession = session;
                // Every Mischgruppe and position first gets one session-only placeholder tier;
                // later steps rely on exactly one per object.
                k.BerechnungTyp = k.GetBerechnungTyp();

                k.Mischgruppen =
                    SortDefault(mgsPerKontrakt.GetValueOrNew(k)).ToImmutableList();
                foreach (var mg in k.Mischgruppen)
                {
                    mg.ZuKontrakt = k;
                    mg.Positionen = ImmutableList<KontraktPositionPoco>.Empty; //werden weiter unten erstellt
                    mg.Staffeln = ImmutableList<KonditionStaffelPoco>.Empty.Add(new KonditionStaffelPoco()
                    {
                        OnlyForSession = true
                    }); //in jeder MG muss mindestens eine Staffel existieren.
                }

                k.KontraktPositionen =
                    SortDefault(kpsPerKontrakt.GetValueOrNew(k)).ToImmutableList();
                foreach (var kp in k.KontraktPositionen)
                {
                    kp.ZuKontrakt = k;
                    kp.Staffeln = ImmutableList<KonditionStaffelPoco>.Empty.Add(new KonditionStaffelPoco()
                    {
                        OnlyForSession = true
                    }); //in jeder kp muss mindestens eine Staffel existieren.

                    if (kp.TeilVonMg != null)
                    {
                        // Single throws if the position's group is not among this contract's
                        // groups or matches more than once.
                        kp.TeilVonMg = k.Mischgruppen.Single(mg => mg.EqualsKey(kp.TeilVonMg));
                        kp.TeilVonMg.Positionen = kp.TeilVonMg.Positionen.Add(kp);
                    }

                    // Predecessor and successor links are looked up by PZN and link kind;
                    // positions without links keep their current values.
                    if (produktVerknuepfungLookup.TryGetValue((kp.PZN, ProduktVerknuepfungSatzartEnum.Vorgaenger),
                        out var vorgaenger))
                    {
                        kp.Vorgaenger = vorgaenger;
                    }

                    if (produktVerknuepfungLookup.TryGetValue((kp.PZN, ProduktVerknuepfungSatzartEnum.Nachfolger),
                        out var nachfolger))
                    {
                        kp.Nachfolger = nachfolger;
                    }

                    if (auftragsRabatteLookupKontraktPos.TryGetValue(kp, out var oAuftragsRabatte))
                    {
                        kp.AuftragZuordnungen = oAuftragsRabatte;
                        foreach (var auftragsRabatt in oAuftragsRabatte)
                        {
                            // The discounts now point to the wired position instance instead of
                            // the key-only reference.
                            auftragsRabatt.ZuKontraktPosition = kp;
                        }
                    }
                }

                //... können Spezialkonditionen mit Staffel ohne Mgen
                //existieren, die im Quellmodel dann mit Positionen versehen werden, hier
                //anhand keyEq wieder entfernt werden.
                foreach (var mg in k.Mischgruppen.Where(m => m.Positionen.IsEmpty))
                {
                    _logger.LogWarning(
                        $"Mischgruppe {mg.Id} ohne Kontraktposition wird wieder gelöscht.");

                    k.Mischgruppen = k.Mischgruppen.Remove(mg);
                }

                foreach (var mg in k.Mischgruppen)
                {
                    mg.Positionen = SortDefault(mg.Positionen).ToImmutableList();
                }

                if (auftragsRabatteLookupKontrakt.TryGetValue(k, out var kontraktRabatte))
                {
                    foreach (var rabatt in kontraktRabatte)
                    {
                        rabatt.ZuKontrakt = k;
                    }
                }
            }

            //In den Konditionen wird mit copy constructorn gearbeitet und es gibt sowohl Konditionen an 
            // Mischgruppen als auch Positionen, Kontrakten und welche von einer extra Tabelle über
            // n:n verbunden wurden. Aus diesem Grund bauen wir uns lookup Dictionaries für die gefundenen
            // Mgen/Kps/Kontrakte um am Ende einfach die Referenzen aus den Alten umzubiegen, von denen
            // die Mgen, Kps, Kontrakte von der ursprünglichen Quelle verwendet wurden und die Referenzen
            // aus der neuen verwendet wurden, damit die die ganzen Konditionen im gleichen Ref-Graphen liegen.
            var mgsSource = kontrakte.SelectMany(m => m.Mischgruppen);


            // Both lookups map any key-equal instance to the wired instance, so conditions can be
            // re-pointed into the same object graph.
            var mgLookup = mgsSource.ToDictionary(x => x, x => x, MischgruppePoco.KeyEqComparer);
            var kpLookup =
                kontrakte.SelectMany(m => m.KontraktPositionen).ToDictionary(x => x, x => x, KontraktPositionPoco.KeyEqComparer);

            var konditionLookup =
                new Dictionary<KonditionPoco, KonditionPoco>(KonditionPoco.KeyEqComparer);

            var konditionen =
                _konditionDao.FindByFKeyZuAktionenSession(session).ToList();

            foreach (var kondition in konditionen)
            {
                // A condition matching both a group and a position would be added twice, and Add
                // throws on the duplicate key.
                if (kondition.ZuMischgruppe != null && mgLookup.TryGetValue(kondition.ZuMischgruppe, out var mg))
                {
                    kondition.ZuMischgruppe = mg;
                    konditionLookup.Add(kondition, kondition);
                }

                if (kondition.ZuKontraktPosition != null &&
                    kpLookup.TryGetValue(kondition.ZuKontraktPosition, out var kp))
                {
                    kondition.ZuKontraktPosition = kp;
                    konditionLookup.Add(kondition, kondition);
                }
                //Die hinteren Referenzen hier sind Teil der owned_by_entity Mechanik der 
                //Konditionen und beziehen sich nicht auf eine Property. Daher können wir
                //an diese Stelle immer keyEq benutzen.
            }


            var prefetchedStaffeln =
                new Dictionary<MischgruppePoco, Dictionary<KontraktPositionPoco, List<KonditionStaffelPoco>>>();

            foreach (var s in _konditionStaffelDao.FindByFKeyZuAktionenSession(session))
            {
                // Each tier is attached depending on which of the two condition references it has;
                // a tier with neither stops loading.
                if (s.ZuKPKondition != null && s.ZuMGKondition == null)
                {
                    //Nur KP-Staffel
                    if (konditionLookup.TryGetValue(s.ZuKPKondition, out var referencedKondition))
                    {
                        s.ZuKPKondition = referencedKondition;

                        // Tiers whose condition was not kept are silently skipped.
                        referencedKondition.ZuKontraktPosition.Staffeln =
                            referencedKondition.ZuKontraktPosition.Staffeln.Add(s);
                    }
                }
                else if (s.ZuKPKondition == null && s.ZuMGKondition != null)
                {
                    //Nur MG-Staffel
                    if (konditionLookup.TryGetValue(s.ZuMGKondition, out var referencedKondition))
                    {
                        s.ZuMGKondition = referencedKondition;
                        referencedKondition.ZuMischgruppe.Staffeln = referencedKondition.ZuMischgruppe.Staffeln.Add(s);
                    }
                }
                else if (s.ZuKPKondition != null && s.ZuMGKondition != null)
                {
                    //Spezialstaffel KP und MG
                    if (konditionLookup.TryGetValue(s.ZuKPKondition, out var referencedKondition))
                    {
                        s.ZuKPKondition = referencedKondition;

                        referencedKondition.ZuKontraktPosition.Staffeln =
                            referencedKondition.ZuKontraktPosition.Staffeln.Add(s);
                            
                        // Only the KP side is checked against the lookup; indexing the MG side
                        // directly throws KeyNotFoundException if its condition was not kept, for
                        // example because its Mischgruppe had no positions and was removed.
                        s.ZuMGKondition = konditionLookup[s.ZuMGKondition];

                        //Die Staffel kommt ohne referenzen zurück aus der DAO.
                        //Damit wir zum Schluß relativ unabhängig vom Ablauf den Punkt in der Staffel mit der Staffelmenge nicht zu früh an die Mgen anheften müssen
                        //tragen wir in vorbereitende Datenstruktur ein auf die wir später bei abgeschlossen Filter/Sort/Spezialstaffelverarbeitung zugreifen können.
                        //Wir greifen absichtlich nicht auf Spezialstaffel.zuKp.zuMg zu, um nicht undurchsichtig mit Referenzen umzugehen, die wir trotz der im Bezug
                        //zur Projektstuktur wandernden Staffel vielleicht noch unberührt wiederfinden wollen. 
                        if (!s.ZuMGKondition.ZuMischgruppe.EqualsKey(s.ZuKPKondition.ZuKontraktPosition.TeilVonMg))
                        {
                            throw new Exception(
                                "Eine Staffel welche eine KP-Kondition und eine MG-Kondition referenziert ist ungültig. Die Kontraktposition ist nicht Teil der selben Mischgruppe!");
                        }

                        // Special tiers are collected per Mischgruppe and position here and only
                        // used after all tiers are read, so the group tiers copied onto positions
                        // below can skip requirements the position already has.
                        prefetchedStaffeln.GetValueOrAddNew(s.ZuMGKondition.ZuMischgruppe)
                            .GetValueOrAddNew(s.ZuKPKondition.ZuKontraktPosition).Add(s);
                    }
                }
                else
                {
                    throw new Exception("Eine KonditionStaffel muss mindestens auf eine Kondition verweisen!");
                }
            }

            
            // Eine KP Gruppenstaffel muss JEDER KP in der Gruppe zugeordnet sein. 
            // Daraus ergibt sich: Jede Gruppenstaffel, welche der Gruppenkondition zugeordnet ist muss
            // Zusätzlich zu jedem Kp in der Gruppe raustapeziert werden.
            foreach (var mg in kontrakte.SelectMany(m=>m.Mischgruppen))
            {
                var mgSpecialStaffeln =
                    prefetchedStaffeln.GetValueOrNew(mg);

                foreach (var position in mg.Positionen)
                {
                    var specialStaffel = mgSpecialStaffeln.GetValueOrNew(position); // Die Staffeln für diese Position aus der Mg

                    // Von der Kondition der Mg nehmen wir alle außer die, die eine der ggf. gerade angerückten Spezialstaffeln haben.. (Sonst haben wir die doppelt)
                    // Filtern dann alle raus die festgelegte Mengen für diese mg haben.. und tapezieren den Rest auf unsere Position.
                    var positionenStaffeln = mg.Staffeln
                        .Where(s => !s.OnlyForSession)
                        .Where(s => !specialStaffel.Any(x => x.EqualsRequirement(s)))
                        .Select(s=>s.Copy());

                    position.Staffeln = position.Staffeln.AddRange(positionenStaffeln);
                }
            }


            //hat jede Mg eine Staffel?
            // Hat jede Mg mindestens eine Staffel mit festgelegter Menge oder festgelegtem Wert
            foreach (var mg in kontrakte.SelectMany(m => m.Mischgruppen).ToList())
            {
                // A Mischgruppe whose only tier is the session placeholder has no configured tier;
                // it is dropped from its contract and its positions are detached, so they stand
                // alone from here on.
                if (mg.Staffeln.All(x=>x.OnlyForSession))
                {
                    _logger.LogWarning(
                        $"Mischgruppe {mg.Id} ohne Staffeln wird wieder gelöscht.");
                    mg.ZuKontrakt.Mischgruppen = mg.ZuKontrakt.Mischgruppen.Remove(mg);
                    foreach (var kp in mg.Positionen)
                    {
                        kp.TeilVonMg = null;
                    }
                }
                else
                {
                    // The placeholder tier takes over the lowest configured quantity; only if no
                    // tier has a quantity does it take the lowest value. First() throws when
                    // neither exists, so every remaining tier must have a quantity or a value.
                    var firstMenge = mg.Staffeln
                        .Where(s => s.Staffelmenge != null && !s.OnlyForSession)
                        .OrderBy(s => s.Staffelmenge.Value).FirstOrDefault();

                    if (firstMenge == null)
                    {
                        firstMenge = mg.Staffeln
                            .Where(s => s.Staffelwert != null && !s.OnlyForSession)
                            .OrderBy(s => s.Staffelwert.Value).First();
                    }

                    {
                        var configuredStaffelSrc = firstMenge;
                        // The placeholder added during wiring is always the first OnlyForSession
                        // tier, because copies from other groups are filtered on OnlyForSession.
                        var configuredStaffel = mg.Staffeln.First(s => s.OnlyForSession);

                        configuredStaffel.Staffelmenge = configuredStaffelSrc.Staffelmenge;
                        configuredStaffel.Staffelwert = configuredStaffelSrc.Staffelwert;
                        configuredStaffel.ZuMGKondition = configuredStaffelSrc.ZuMGKondition;
                    }
                }
            }

            //Hat jede KP mindestens eine Staffel mit Menge oder Wert?
            foreach (var kp in kontrakte.SelectMany(m=>m.KontraktPositionen).ToList())
            {
                // A position with only its placeholder gets the first condition of that position;
                // without one, a cash-discount condition is built from the position's own purchase
                // fields and the placeholder is flagged as a minimum-quantity dummy.
                if (kp.Staffeln.All(x => x.OnlyForSession))
                {
                    //Es wurde nicht konfiguriert oder erbt von der Gruppe. Alte Logik erzeugt forceful überweiserlose dummy Konditioneb
                    var kpKondition = konditionen.FirstOrDefault(k => k.ZuKontraktPosition?.EqualsKey(kp) ?? false);
                    if (kpKondition != null)
                    {
                        // Single holds because exactly one placeholder is added per position and
                        // copied group tiers are never OnlyForSession.
                        kp.Staffeln.Single(s=>s.OnlyForSession).ZuKPKondition = kpKondition;
                    }
                    else
                    {
                        //Alles auf null (nur MgMenge ist überweiser) aber in oberer Abfrage auch bestimmt nur mit anderen Staffeln
                        //möglich.
                        kpKondition = new KonditionPoco()
                        {
                            GueltigVon = kp.GueltigVon,
                            GueltigBis = kp.GueltigBis,
                            ZuAktionenSession = kp.ZuAktionenSession,
                            ZuKontraktPosition = kp,
                            Rabattform = RabattformEnum.Barrabatt,

                            EinkaufMenge = kp.EinkaufMenge,
                            EinkaufMengeOhneUeberweiser = kp.EinkaufMengeOhneUeberweiser,
                            EinkaufRabatt = kp.EinkaufRabatt,
                            EinkaufMengeUeberweiser = kp.EinkaufMengeUeberweiser,
                            EinkaufWertUeberweiser = kp.EinkaufWertUeberweiser,
                            EinkaufWertOhneUeberweiser = kp.EinkaufWertOhneUeberweiser,
                            EinkaufWert = kp.EinkaufWert
                        };

                        kp.Staffeln.Single(s => s.OnlyForSession).IsMindestmengeDummyStaffel = true;
                        kp.Staffeln.Single(s => s.OnlyForSession).ZuKPKondition = kpKondition;

                    }
                }
                else
                {
                    // Manuell Mengen oder Werte in Konditionsstaffeln
                    var configuredStaffel = kp.Staffeln.Single(s=>s.OnlyForSession);
                    var configuredStaffeln = kp.Staffeln
                        .Where(s => s.Staffelmenge != null && !s.OnlyForSession)
                        .OrderBy(s => s.Staffelmenge.Value).ToList();
                    if (configuredStaffeln.Any())
                    {
                        // Set to zero first so the placeholder carries a quantity even when no
                        // quantity tier has a KP condition; null would make it look like a value
                        // tier.
                        configuredStaffel.Staffelmenge = 0; // nicht null!
                        
                        var firstMenge = configuredStaffeln
                            .FirstOrDefault(s => s.ZuKPKondition != null);
                        if (firstMenge != null)
                        {
                            configuredStaffel.Staffelmenge = firstMenge.Staffelmenge;
                        }
                    }
                    else
                    {
                        // With no quantity tiers the placeholder takes the lowest value that has a
                        // KP condition, or zero if there is none.
                        configuredStaffel.Staffelwert = kp.Staffeln
                            .Where(s => s.Staffelwert != null && !s.OnlyForSession && s.ZuKPKondition != null)
                            .OrderBy(s => s.Staffelwert.Value).FirstOrDefault()?.Staffelwert ?? 0;

                    }

                    // The placeholder points to the same conditions as the first tier that has a
                    // KP condition, so calculation can reach the position's condition through it.
                    var refStaffel = kp.Staffeln.FirstOrDefault(s=>s.ZuKPKondition!=null);
                    if (refStaffel != null)
                    {
                        configuredStaffel.ZuKPKondition = refStaffel.ZuKPKondition;
                        configuredStaffel.ZuMGKondition = refStaffel.ZuMGKondition;
                    }
                    else
                    {
                        var kpKondition =
                            konditionen.FirstOrDefault(k => k.ZuKontraktPosition?.EqualsKey(kp) ?? false);
                        if (kpKondition != null)
                        {
                            configuredStaffel.ZuKPKondition = kpKondition;
                        }
                    }
                    
                }
            }

            // FilterEinschreiber may change the contract list; the steps below and the returned
            // model use only its result.
            kontrakte = FilterEinschreiber(kontrakte);
            foreach (var mg in kontrakte.SelectMany(m => m.Mischgruppen))
            {
                // Tiers are sorted by value, then quantity, only after FilterEinschreiber so the
                // order matches the final contract list.
                mg.Staffeln = mg.Staffeln.OrderBy(s=>s.Staffelwert).ThenBy(s=>s.Staffelmenge).ToImmutableList();
            }

            foreach (var kp in kontrakte.SelectMany(m => m.KontraktPositionen))
            {
                // Tiers without an MG condition come first, then value and quantity ascending;
                // nulls sort before any value.
                kp.Staffeln = kp.Staffeln.OrderByDescending(s=>s.ZuMGKondition==null).ThenBy(s => s.Staffelwert).ThenBy(s => s.Staffelmenge).ToImmutableList();
            }

            // Positions are grouped by PZN across all contracts; every position shares one
            // immutable list of all positions for the same article, itself included.
            foreach (var sameKps in kontrakte.SelectMany(m=>m.KontraktPositionen).GroupBy(kp=>kp.PZN))
            {
                var kpSames = sameKps.ToImmutableList();
                foreach (var samesPos in sameKps)
                {
                    samesPos.SameArtikel = kpSames;
                }
            }
            
            // The model gets the full order set, synthetic orders included, and the discounts
            // grouped by order.
            return new AktionsModel(kontrakte.ToImmutableList(), auftrageLookup, auftragsRabatteLookup);
        }
    }
}
