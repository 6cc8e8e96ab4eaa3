/*
 * Builds and evaluates a working model that maps each mix group and each contract position to a
 * pair of its active tier and a planned discount, plus the order-discount records grouped by their
 * order. CreateInit starts a fresh model from an AktionsModel with zeroed planned values, while
 * CreateFrom rebuilds one from the session tiers already stored on the contracts.
 * PrepareCalculationFor clears cached RabattCalc values before a position is recalculated.
 * CalculateRabattUpdate turns the model into a RabattUpdate of removed and added entries keyed by
 * tier; an initial model reports every entry as added.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Extensions.Logging;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using QUAVABEX.DataModel;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        private partial class TempModel
        {
            /// <summary>
            /// The model is flagged as initial, so a later CalculateRabattUpdate reports all of its
            /// entries as added.
            /// </summary>
            public static TempModel CreateInit(AktionsModel aktionsModel)
            {
                var kontrakte = aktionsModel.Kontrakte;
                var ergAuftragRabattPocos = new List<AktionenAuftragRabattPoco>();

                // ToDictionary throws if two positions are equal under KeyEqComparer, so each
                // position may appear only once across all contracts.
                var kpModel = kontrakte.SelectMany(k => k.KontraktPositionen)
                    .ToDictionary(kp => kp, kp =>
                        {
                            KonditionStaffelPoco rabattStaffel;

                            // For the Einschreibung period, the tier active at quantity 0 and
                            // value 0 is looked up among non-session tiers that have a condition.
                            // If none matches, the single session tier is used. Single throws
                            // unless exactly one session tier exists.
                            if (kp.ZuKontrakt.Periode == KontraktPeriodeEnum.Einschreibung)
                            {
                                rabattStaffel = KontraktPositionPoco.GetActiveStaffelFor(0, 0, kp.Staffeln.Where(x => !x.OnlyForSession && x.ZuKPKondition != null).ToList());
                                if (rabattStaffel == null)
                                    rabattStaffel = kp.Staffeln.Single(x => x.OnlyForSession);
                            }
                            else
                                rabattStaffel = kp.Staffeln.Single(x => x.OnlyForSession);

                            // Sofortrabatt contracts keep only the session assignments, while
                            // other calculation types keep all of them. Each kept assignment goes
                            // through Copy().
                            var auftragRabattPocos = kp.ZuKontrakt.BerechnungTyp == KontraktBerechnungTyp.Sofortrabatt
                                ? kp.AuftragZuordnungen.Where(c => c.OnlyForSession).Select(c => c.Copy()).ToImmutableList()
                                : kp.AuftragZuordnungen.Select(c => c.Copy()).ToImmutableList();

                            // The value selector has a side effect: the same copies are also
                            // collected here to build the per-order lookup after both dictionaries
                            // exist.
                            ergAuftragRabattPocos.AddRange(auftragRabattPocos);

                            // The planned discount starts from the ordered quantity, with every
                            // amount, count and flag at zero or false.
                            var rabattGeplant = new RabattGeplant(
                                kp.MengeBestellung,
                                0.0m,
                                0.0m,
                                kp.FreigegebenDurch,
                                auftragRabattPocos,
                                0,
                                AktionWarning.None,
                                false,
                                false,
                                0,
                                0,
                                0);
                            return (rabattStaffel, rabattGeplant);
                        }, KontraktPositionPoco.KeyEqComparer);

                var mgModel = kontrakte.SelectMany(k => k.Mischgruppen)
                    .ToDictionary(mg => mg, mg =>
                        {
                            KonditionStaffelPoco rabattStaffel;

                            if (mg.ZuKontrakt.Periode == KontraktPeriodeEnum.Einschreibung)
                            {
                                // Unlike for positions, non-session tiers of a mix group are not
                                // filtered on ZuKPKondition.
                                rabattStaffel = MischgruppePoco.GetActiveStaffelFor(0, 0, mg.Staffeln.Where(x => !x.OnlyForSession).ToList());
                                if (rabattStaffel == null)
                                    rabattStaffel = mg.Staffeln.Single(x => x.OnlyForSession);
                            }
                            else
                                rabattStaffel = mg.Staffeln.Single(x => x.OnlyForSession);


                            // The result is the last position's approver if every approver is set,
                            // and null as soon as any is null. For example, [A, B, C] gives C, and
                            // [A, null, C] gives null. A group without positions makes Aggregate
                            // throw.
                            var freigabe = mg.Positionen
                                .Select(kp => kp.FreigegebenDurch)
                                .Aggregate((u1, u2) =>
                                {
                                    if (u1 != null)
                                        return u2;
                                    return null;
                                });
                            // A mix group has no order assignments of its own, so its list starts
                            // empty and its quantity starts at 0.
                            var rabattGeplant = new RabattGeplant(
                                0,
                                0.0m,
                                0.0m,
                                freigabe,
                                ImmutableList<AktionenAuftragRabattPoco>.Empty,
                                0,
                                AktionWarning.None,
                                false,
                                false,
                                0,
                                0,
                                0);
                            return (rabattStaffel, rabattGeplant);

                        }, MischgruppePoco.KeyEqComparer);

                // Orders are grouped with AktionenAuftragPoco.KeyEqComparer, so equal orders share
                // one list of discount records.
                return new TempModel(true, 
                    mgModel, kpModel,
                    ergAuftragRabattPocos.GroupBy(a => a.ZuAktionenAuftrag, AktionenAuftragPoco.KeyEqComparer)
                       .ToImmutableDictionary(a => a.Key, a => a.ToImmutableList(), AktionenAuftragPoco.KeyEqComparer)
                    );
            }

            /// <summary>
            /// Reads the session tier already set on every group and position, and uses its
            /// SessionRabatt. Value throws if a tier has no session discount.
            /// </summary>
            public static TempModel CreateFrom(ICollection<KontraktPoco> kontrakte)
            {
                var mgModel = kontrakte.SelectMany(k => k.Mischgruppen)
                    .ToDictionary(mg => mg, mg =>
                        {
                            var rabattStaffel = mg.SessionRabattStaffel;
                            return (staffel: rabattStaffel, rabattGeplant: rabattStaffel.SessionRabatt.Value);
                        }, MischgruppePoco.KeyEqComparer);

                var kpModel = kontrakte.SelectMany(k => k.KontraktPositionen)
                    .ToDictionary(kp => kp, kp =>
                        {
                            var rabattStaffel = kp.SessionRabattStaffel;
                            return (staffel: rabattStaffel, rabattGeplant: rabattStaffel.SessionRabatt.Value);
                        }, KontraktPositionPoco.KeyEqComparer);

                // The per-order lookup is built from each position's own SessionRabatt rather than
                // from its tier's.
                var resModel = kontrakte.SelectMany(k => k.KontraktPositionen)
                    .SelectMany(kp => kp.SessionRabatt.AuftragRabatte)
                    .GroupBy(a => a.ZuAktionenAuftrag, AktionenAuftragPoco.KeyEqComparer)
                    .ToImmutableDictionary(a => a.Key, a => a.ToImmutableList(), AktionenAuftragPoco.KeyEqComparer);

                // False marks a rebuilt model, so updates are computed as differences rather than
                // as a full add.
                return new TempModel(false, mgModel, kpModel, resModel);
            }

            /// <summary>
            /// Positions of the same article that belong to a mix group have RabattCalc reset for
            /// every position in that group. Other positions are reset only for themselves.
            /// </summary>
            public void PrepareCalculationFor(KontraktPositionPoco kp)
            {
                foreach (var artPosition in kp.SameArtikel)
                {
                    if (artPosition.TeilVonMg != null)
                    {
                        foreach (var kpOne in artPosition.TeilVonMg.Positionen)
                        {
                            var rabatte = Get(kpOne).rabattGeplant.AuftragRabatte;
                            foreach (var r in rabatte)
                                r.RabattCalc = null;
                        }
                    }
                    else
                    {
                        var rabatte = Get(artPosition).rabattGeplant.AuftragRabatte;
                        foreach (var r in rabatte)
                            r.RabattCalc = null;
                    }
                }
            }

            public IAktionenServiceData.RabattUpdate CalculateRabattUpdate()
            {
                // ToImmutableDictionary throws if two entries share the same tier.
                if (_isInitialModel)
                    return new IAktionenServiceData.RabattUpdate(ImmutableDictionary<KonditionStaffelPoco, RabattGeplant>.Empty,
                        _mgModel.Values.Concat(_kpModel.Values).ToImmutableDictionary(x => x.Staffel, x => x.rabattGeplant));

                // Removed and added entries of mix groups and positions are merged into one
                // dictionary each, keyed by tier.
                var mgUpdate = _mgModel.CalculateUpdate();
                var kpUpdate = _kpModel.CalculateUpdate();
                return new IAktionenServiceData.RabattUpdate(
                    mgUpdate.ValuesRemovedFromModel.Values.Concat(kpUpdate.ValuesRemovedFromModel.Values).ToImmutableDictionary(x => x.Staffel, x => x.rabattGeplant),
                    mgUpdate.ValuesAddedToModel.Values.Concat(kpUpdate.ValuesAddedToModel.Values).ToImmutableDictionary(x => x.Staffel, x => x.rabattGeplant));
            }
        }
    }
}
