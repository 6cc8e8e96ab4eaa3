/*
 * Fetches pharmacy and wholesaler access data from the ERP service, but only when the local
 * settings lack the pharmacy name, lack the operating number, or have an active non-Obleza
 * wholesaler without a webservice URL. ExecuteUnchecked pairs archive wholesaler nodes with their
 * parsed GhKennung, computes those three flags and runs GetAndUpdateInfos inside a RepeatableRead
 * transaction, rolling back and rethrowing on any exception. GetAndUpdateInfos groups the ERP
 * access data by canonical prefix and fills the settings fields. It hands the credential updates
 * to UpdateGhObleza and UpdateGh, which both vet the data through FilterZugangsdaten and put new
 * wholesaler codes ahead of the existing ones. The settings are written once, at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;


using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Data;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP;

using Obleza.DB;

using Microsoft.Extensions.Logging;

using static JALRINIX.Contracts.ERP.Data.ApothekenInfoDtoV4;

namespace JALRINIX.DataService.Jobs
{
    [SyncMustBeActiveErp]
    [NotInNachtmodus]
    public class SyncApoInfo : PeriodicJobWithPrecondition
    {
        readonly IErpService                  _erpService;
        readonly ITransactionManagerSingleDS  _txManager;
        readonly IRekoLieferantConfigDao      _rekoLieferantConfigDao;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public SyncApoInfo(IErpService erpService, ITransactionManagerSingleDS txManager, IRekoLieferantConfigDao rekoLiefConfigDao)
        {
            _erpService             = erpService ?? throw new ArgumentNullException(nameof(erpService));
            _txManager              = txManager ?? throw new ArgumentNullException(nameof(txManager));
            _rekoLieferantConfigDao = rekoLiefConfigDao ?? throw new ArgumentNullException(nameof(rekoLiefConfigDao));
        }

        protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

        protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
        {
            var archive = EinstellungenService.GetArchiveTreeModel(withConfigNames: true);
            // Mapping keys shorter than three characters are skipped before parsing, and codes
            // that do not parse as valid are dropped.
            var ghGuids = ArchiveTreeService.GHNodeGuidMapping
                .Where(x => x.Key.Length >= 3)
                .Select(x => (gh: new GhKennung(x.Key), guid: x.Value))
                .Where(x => x.gh.IsValid)
                .ToArray();
            // Each wholesaler node is matched to its code by SystemGuid. SingleOrDefault throws if
            // two mapping entries share a guid, and only nodes whose matched code has a non-null
            // Full are kept.
            var ghNodes = archive.RekoLiefNodes
                .Select(l => (node: l, ghKennung: ghGuids.SingleOrDefault(g => g.guid.Guid == l.SystemGuid).gh))
                .Where(x => x.ghKennung.Full != null)
                .ToArray();

            var isApoNameMissing        = string.IsNullOrWhiteSpace(Einstellungen.ApothekenName);
            // An operating number of zero counts as missing.
            var isBetriebsnummerMissing = Einstellungen.Betriebsnummer == 0;
            // Only active non-Obleza wholesalers with an empty URL trigger the sync. Obleza
            // credentials themselves are refreshed only together with a name or wholesaler fetch.
            var isEPharmGhMissing       = ghNodes.Any(gh => !gh.ghKennung.IsObleza
                                                         && gh.node.AktivStatusCoerced != ArchiveNodeAktivStatus.Delete
                                                         && string.IsNullOrWhiteSpace(gh.node.RekoLieferantConfig.WebserviceURL));

            // When no flag is set, the job reports success without calling the ERP service or
            // opening a transaction.
            if (!(isApoNameMissing
                || isBetriebsnummerMissing
                || isEPharmGhMissing))
            {
                return JobResult.CreateSuccess();
            }

            try
            {
                Logger.LogInformation(
                    "Rufe Informationen ab, da isApoNameMissing {isApoNameMissing} " +
                    "und isBetriebsnummerMissing {isBetriebsnummerMissing} " +
                    "und isEPharmGhMissing {isEPharmGhMissing} ist.",
                    isApoNameMissing, isBetriebsnummerMissing, isEPharmGhMissing
                );

                // The transaction covers the markForUpdate config reads, the config updates and
                // the settings write, so an exception in any of them rolls all of them back
                // together.
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                GetAndUpdateInfos(ghNodes, isApoNameMissing, isBetriebsnummerMissing, isEPharmGhMissing);
                _txManager.CommitTransaction();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Fehler beim Synchronisieren der Einstellungen");
                _txManager.RollbackTransaction();
                // Rethrowing makes the job fail instead of reporting success after a rollback.
                throw;
            }

            return JobResult.CreateSuccess();
        }

        /// <summary>
        /// Called from ExecuteUnchecked while its transaction is open. The flags decide which parts
        /// of the settings and wholesaler configs are overwritten.
        /// </summary>
        public void GetAndUpdateInfos(
            (ArchiveNodePoco node, GhKennung ghKennung)[] ghNodes,
            bool isApoNameMissing,
            bool isBetriebsnummerMissing,
            bool isEPharmGhMissing
        )
        {
            var apotheke = _erpService.GetApothekenInfo();
            // A lookup returns an empty sequence for an absent key, so a wholesaler with no ERP
            // data reaches FilterZugangsdaten as empty and is only logged, not thrown.
            var zdItem = apotheke.GhZugangsdaten
                .Select(zd => (zd, gh: new GhKennung(zd.GhKennung)))
                .Where(x => x.gh.IsValid)
                .ToLookup(keySelector: x => x.gh.PrefixCanonical);

            var einstellungen = EinstellungenService.GetEinstellungen();

            if (isBetriebsnummerMissing)
            {
                // The ERP value is taken as is, even if it is zero too.
                einstellungen.Betriebsnummer = apotheke.Betriebsnummer;
            }

            if (isApoNameMissing)
            {
                einstellungen.ApothekenName       = apotheke.ApothekenName ?? "";
                einstellungen.Strasse             = apotheke.Strasse ?? "";
                // Combines city and postal code, e.g. Ort "Graz" and PLZ "8010" give "Graz
                // (8010)". Null parts concatenate as empty, giving " ()".
                einstellungen.Ort                 = apotheke.Ort + " (" + apotheke.PLZ + ")";
                einstellungen.OblezaPointUser      = apotheke.OblezaPointUser;
                // A null user or password is replaced by an empty string or empty array before
                // decryption.
                einstellungen.OblezaPointPassword  = ApothekenInfoDtoV2.Decrypt(apotheke.OblezaPointUser ?? "", apotheke.OblezaPointPassword ?? new byte[0]);
            }

            if (isApoNameMissing || isEPharmGhMissing)
            {
                // Single throws if the Obleza 00 node is absent or is not in ghNodes, which
                // aborts the transaction. This also runs when only a non-Obleza wholesaler was
                // missing its URL.
                var nodeObleza00 = ghNodes.Select(x => x.node).Single(n => n.SystemGuid == ArchiveTreeService.GhOblezaGuid00.Guid);

                // The Obleza access data are taken from the "HER" group of the lookup.
                UpdateGhObleza(einstellungen, nodeObleza00, zdItem["HER"]);
            }

            if (isEPharmGhMissing)
            {
                // All non-Obleza wholesalers are updated, including deleted ones and those that
                // already have a URL. UpdateGh skips only those whose user and password are
                // already set.
                foreach (var gh in ghNodes.Where(gh => !gh.ghKennung.IsObleza))
                {
                    var node = gh.node;
                    var name = node.Name;
                    // Known wholesalers get a fixed name, and others keep the node name. The name
                    // only labels the log messages and keys the once-only logging in
                    // FilterZugangsdaten.
                    if      (gh.ghKennung.IsJacoby)    name = "Jacoby";
                    else if (gh.ghKennung.IsKwizda)    name = "Kwizda";
                    else if (gh.ghKennung.IsPharmosan) name = "Pharmosan";
                    else if (gh.ghKennung.IsPhoenix)   name = "Phoenix";
                    else if (gh.ghKennung.IsRichter)   name = "Richter";

                    // The access data are looked up by the node code's canonical prefix.
                    UpdateGh(einstellungen.Betriebsnummer, node, name, zdItem[gh.ghKennung.PrefixCanonical]);
                }
            }

            EinstellungenService.Set(einstellungen);
        }

        private void UpdateGhObleza(
            EinstellungenPoco                  einstellungen,
            ArchiveNodePoco                    nodeObleza00,
            IEnumerable<(GhZugangsdatenDto zd, GhKennung ghKennung)>  zdHer
        )
        {
            // The config is fetched with markForUpdate before the checks, so it is read even on
            // the early-return paths.
            var config = _rekoLieferantConfigDao.FindOneByKey(nodeObleza00.RekoLieferantConfig, markForUpdate: true);
            // For Obleza, existing credentials are checked in the global settings, not in the node
            // config as in UpdateGh.
            if (!string.IsNullOrWhiteSpace(einstellungen.WebserviceUser)
                && !string.IsNullOrWhiteSpace(einstellungen.WebservicePassword))
            {
                Logger.LogInformation("Die Zugangsdaten für Obleza werden nicht aus der WaWi aktualisiert, da diese (Benutzer, Kennwort) bereits in Obleza Digital gepflegt sind.");
                return;
            }
            var items = FilterZugangsdaten("Obleza", zdHer);
            if (items == null) {
                // Logging was already done.
                return;
            }
            // FilterZugangsdaten returns only entries that agree on all four fields, so the first
            // one stands for all.
            var item = items.First();
            // The IDF is filled only when empty, while the URL, user and password are always
            // overwritten.
            if (string.IsNullOrWhiteSpace(einstellungen.WebserviceIDF))
            {
                einstellungen.WebserviceIDF = item.zd.CustomerId;
            }
            einstellungen.WebserviceURL = item.zd.EPharmGHBaseUrl.Substring(0, item.zd.EPharmGHBaseUrl.TrimEnd('/').Length - "epharmgh".Length);
            einstellungen.WebserviceUser = item.zd.Benutzername;
            einstellungen.WebservicePassword = ApothekenInfoDtoV2.Decrypt(item.zd.Benutzername ?? "", item.zd.Password ?? new byte[0]);
            // Five-character codes come first, among them any other before "HER80", then shorter
            // before longer, then alphabetical. E.g. {"HER","HER80","HER12"} becomes HER12, HER80,
            // HER.
            string[] orderedNewGh = items
                .Select(x => x.ghKennung.Full)
                .Distinct()
                .OrderByDescending(gh => gh.Length == 5)
                .ThenByDescending(gh => gh != "HER80")
                .ThenBy(gh => gh.Length)
                .ThenBy(gh => gh)
                .ToArray();
            // New codes come first, followed by the old codes not among them, in their previous
            // order.
            config.SetGHKennungen(orderedNewGh.Concat(config.GetGHKennungen().Where(old => !orderedNewGh.Contains(old))));
            _rekoLieferantConfigDao.Update(config);
        }

        private void UpdateGh(
            Int32                              betriebsnummer,
            ArchiveNodePoco                    node,
            String                             name,
            IEnumerable<(GhZugangsdatenDto zd, GhKennung ghKennung)>  zdLieferant
        )
        {
            var config = _rekoLieferantConfigDao.FindOneByKey(node.RekoLieferantConfig, markForUpdate: true);

            // Here existing credentials are checked on the wholesaler's own config.
            if (!String.IsNullOrWhiteSpace(config.WebserviceUser)
                && !String.IsNullOrWhiteSpace(config.WebservicePassword))
            {
                Logger.LogInformation(
                    "Die Zugangsdaten für {lieferant} werden nicht aus der WaWi aktualisiert, da diese (Benutzer, Kennwort) bereits in Obleza Digital gepflegt sind.",
                    name
                );

                return;
            }

            var items = FilterZugangsdaten(name, zdLieferant);
            if (items == null) {
                // Logging was already done.
                return;
            }

            var item = items.First();

            // Unlike the Obleza IDF, the customer id is always overwritten.
            config.WebserviceCustomerId       = item.zd.CustomerId;
            // Same base-URL trimming as for Obleza: the trailing "epharmgh" segment and any
            // trailing slashes are dropped, and a URL shorter than that segment throws and rolls
            // back the whole job.
            config.WebserviceURL              = item.zd.EPharmGHBaseUrl.Substring(
                0,
                item.zd.EPharmGHBaseUrl.TrimEnd('/').Length - "epharmgh".Length
            );
            config.WebserviceUser             = item.zd.Benutzername;
            config.WebservicePassword         = ApothekenInfoDtoV2.Decrypt(item.zd.Benutzername ?? "", item.zd.Password ?? new byte[0]);

            // Same ordering as for Obleza, but without the special place for "HER80".
            string[] orderedNewGh = items
                .Select(x => x.ghKennung.Full)
                .Distinct()
                .OrderByDescending(gh => gh.Length == 5)
                .ThenBy(gh => gh.Length)
                .ThenBy(gh => gh)
                .ToArray();

            // Materialised as a list because ProcessPhoneixBranches may append to it.
            var toSetGhKennungen = orderedNewGh.Concat(config.GetGHKennungen().Where(old => !orderedNewGh.Contains(old))).ToList();

            // Branch codes are added only for the Phoenix node.
            if (ArchiveTreeService.GhPhoenixGuid.Guid == node.SystemGuid)
            {
                ProcessPhoneixBranches(betriebsnummer, toSetGhKennungen);
            }

            config.SetGHKennungen(toSetGhKennungen);

            _rekoLieferantConfigDao.Update(config);
        }

        /// <summary>
        /// Returns null when no entry is complete or when complete entries disagree. A non-null
        /// result is never empty, and all of its entries share customer id, user, password and URL.
        /// </summary>
        private (GhZugangsdatenDto zd, GhKennung ghKennung)[] FilterZugangsdaten(
            String lieferant,
            IEnumerable<(GhZugangsdatenDto zd, GhKennung gh)>   zdLieferant
        ) {
            var items = zdLieferant
                .Where(x => !string.IsNullOrWhiteSpace(x.zd.CustomerId)
                    && !string.IsNullOrWhiteSpace(x.zd.Benutzername)
                    && x.zd.Password?.Length > 0
                    && !string.IsNullOrWhiteSpace(x.zd.EPharmGHBaseUrl)
                )
                .ToArray();
            // Skip(1).Any() is true when there is more than one distinct group.
            if (!items.Any())
            {
                LoggerExtensions.LogInformation(
                    Logger.LogOnceSerious(ref _filterZugangsdatenLogIncomplete, lieferant, LogLevel.Warning),
                    "Die aus der WaWi empfangenen Zugangsdaten für {lieferant} sind in keinem Fall vollständig (IDF, Benutzer, Kennwort, URL), und daher werden sie nicht übernommen.",
                    lieferant
                );
                return null;
            }
            else if (items
                .GroupBy(x => (
                    x.zd.CustomerId,
                    x.zd.Benutzername,
                    string.Join(",", x.zd.Password),
                    x.zd.EPharmGHBaseUrl
                ))
                .Skip(1)
                .Any()
            ) {
                LoggerExtensions.LogInformation(
                    Logger.LogOnceSerious(ref _filterZugangsdatenLogAmbiguous, lieferant, LogLevel.Warning),
                    "Die aus der WaWi empfangenen Zugangsdaten für {lieferant} sind nicht eindeutig (IDF, Benutzer, Kennwort, URL), und daher werden sie nicht übernommen.",
                    lieferant
                );
                return null;
            }
            return items;
        }

        /// <summary>
        /// Static, so they are shared by every instance of the job. Separate sets keep the
        /// incomplete and ambiguous messages tracked apart, keyed by wholesaler name.
        /// </summary>
        private static ImmutableHashSet<string> _filterZugangsdatenLogIncomplete;
        private static ImmutableHashSet<string> _filterZugangsdatenLogAmbiguous;

        /// <summary>
        /// Takes characters four and five of every code at least five long as branch numbers, e.g.
        /// "PHO62" gives "62", whatever the prefix. Missing branches are appended at the end: 61
        /// always, 62 for 50000–69999, 64 for 80000–99999, and 63 for 40000–49999 or 70000–79999.
        /// E.g. number 45000 with ["PHO61"] adds only PHO63.
        /// </summary>
        private static void ProcessPhoneixBranches(Int32 betriebsnummer, List<string> toSetGhKennungen)
        {
            string[] branches = toSetGhKennungen.Where(o => o.Length >= 5).Select(o => o.Substring(3, 2)).Distinct().ToArray();
            if (!branches.Contains("61"))
            {
                toSetGhKennungen.Add("PHO61");
            }
            if (betriebsnummer >= 50000 && betriebsnummer <= 69999 && !branches.Contains("62"))
            {
                toSetGhKennungen.Add("PHO62");
            }
            if (betriebsnummer >= 80000 && betriebsnummer <= 99999 && !branches.Contains("64"))
            {
                toSetGhKennungen.Add("PHO64");
            }
            if ((betriebsnummer >= 40000 && betriebsnummer <= 49999
                || betriebsnummer >= 70000 && betriebsnummer <= 79999)
                && !branches.Contains("63")
            ) {
                toSetGhKennungen.Add("PHO63");
            }
        }

        /// <summary>
        /// Nothing is released here, and the injected services are not disposed by this job.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
