// Stand-in for the AIT2 ERP system: the services of 012's contracts, working on the data files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using JALRINIX.Contracts.ERP.Data;

namespace AIT2ErpStandIn
{
    /// <summary>Status.json: the mode, status and contract versions the system reports.</summary>
    public class StatusData
    {
        public ServiceModeEnumV1 Mode { get; set; } = ServiceModeEnumV1.AIT2;
        public ServiceStatusEnumV1 Status { get; set; } = ServiceStatusEnumV1.Connected;
        public List<int> StatusContractVersions { get; set; } = new List<int> { 1 };
        public List<int> ContractVersions { get; set; } = new List<int> { 1, 2, 3, 4, 5, 6 };
    }

    /// <summary>Bestellungen.json: an order the system created for backorder entries.</summary>
    public class BestellungData
    {
        public string ErpUserId { get; set; }
        public DateTime Datum { get; set; }
        public List<RueckstandEntryDtoV1> Positionen { get; set; }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class StatusService : JALRINIX.Contracts.ERP.StatusService.v1.IStatusService
    {
        private readonly ErpData _data;
        public StatusService(ErpData data) => _data = data;
        public ServiceModeEnumV1 GetMode() => _data.Read<StatusData>("Status").Mode;
        public ReadOnlyCollection<int> GetSupportedStatusContractVersions() => _data.Read<StatusData>("Status").StatusContractVersions.AsReadOnly();
        public ReadOnlyCollection<int> GetSupportedContractVersions() => _data.Read<StatusData>("Status").ContractVersions.AsReadOnly();
        public ServiceStatusEnumV1 GetStatus() => _data.Read<StatusData>("Status").Status;
    }

    /// <summary>ApothekenInfo.json holds the newest form (V3); the older versions get its first fields.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ApothekenInfoService : JALRINIX.Contracts.ERP.Service.v4.IApothekenInfoServiceQuery,
        JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery, JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery
    {
        private readonly ErpData _data;
        public ApothekenInfoService(ErpData data) => _data = data;

        private ApothekenInfoDtoV3 Info => _data.Read<ApothekenInfoDtoV3>("ApothekenInfo");

        public ApothekenInfoDtoV1 GetGeneralInfo()
        {
            var i = Info;
            return new ApothekenInfoDtoV1 { DatabaseVersion = i.DatabaseVersion, ERPSystemVersion = i.ERPSystemVersion, Betriebsnummer = i.Betriebsnummer, ApothekenName = i.ApothekenName };
        }

        ApothekenInfoDtoV2 JALRINIX.Contracts.ERP.Service.v5.IApothekenInfoServiceQuery.GetGeneralInfo()
        {
            var i = Info;
            return new ApothekenInfoDtoV2
            {
                DatabaseVersion = i.DatabaseVersion, ERPSystemVersion = i.ERPSystemVersion, Betriebsnummer = i.Betriebsnummer, ApothekenName = i.ApothekenName,
                PLZ = i.PLZ, Ort = i.Ort, Strasse = i.Strasse, IDF = i.IDF, SAP_Benutzername = i.SAP_Benutzername, SAP_PWD = i.SAP_PWD,
            };
        }

        ApothekenInfoDtoV3 JALRINIX.Contracts.ERP.Service.v6.IApothekenInfoServiceQuery.GetGeneralInfo() => Info;
    }

    /// <summary>Articles (Artikel.json), open customer demands (Nachfragen.json), stock from both and the goods receipts.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ArtikelService : JALRINIX.Contracts.ERP.Service.v6.IArtikelServiceQuery
    {
        private readonly ErpData _data;
        public ArtikelService(ErpData data) => _data = data;

        public List<ArtikelDtoV1> FindByKey(List<ArtikelKeyDtoV1> artikel)
        {
            var pzns = new HashSet<int>(artikel.Select(a => a.PZN));
            return _data.Read<List<ArtikelDtoV1>>("Artikel").Where(a => pzns.Contains(a.PZN)).ToList();
        }

        public List<ArtikelNachfrageDtoV1> OffeneNachfragenFor(List<ArtikelKeyDtoV1> artikel) =>
            _data.Read<List<ArtikelNachfrageDtoV1>>("Nachfragen").Where(n => artikel.Contains(n.Artikel)).ToList();

        /// <summary>Stock from the article; last receipt and supplier from the newest goods receipt holding the article (and batch).</summary>
        public List<InventoryInfoDtoV1> InventoryInfoFor(List<ArtikelChargeKeyDtoV1> infosFor)
        {
            var artikel = _data.Read<List<ArtikelDtoV1>>("Artikel");
            var wareneingaenge = _data.Read<List<WareneingangDtoV1>>("Wareneingaenge");
            return infosFor.Select(key =>
            {
                var letzter = wareneingaenge
                    .Where(w => w.Positionen.Any(p => p.PZN == key.PZN && (key.Charge == null || (p.ChargenMitMengen ?? new List<Tuple<string, int>>()).Any(c => c.Item1 == key.Charge))))
                    .OrderByDescending(w => w.BearbeitetAm).FirstOrDefault();
                return new InventoryInfoDtoV1
                {
                    Artikel = key,
                    Lagerstand = artikel.FirstOrDefault(a => a.PZN == key.PZN)?.Lagerstand,
                    LetzterBezug = letzter?.BearbeitetAm,
                    LetzteBewegung = letzter?.BearbeitetAm,
                    LetzterLieferant = letzter?.Lieferant,
                };
            }).ToList();
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class GeschaeftspartnerService : JALRINIX.Contracts.ERP.Service.v6.IGeschaeftspartnerServiceQuery
    {
        private readonly ErpData _data;
        public GeschaeftspartnerService(ErpData data) => _data = data;
        public List<LieferantDtoV1> ReadAllGH() => _data.Read<List<LieferantDtoV1>>("Lieferanten");
    }

    /// <summary>Returns to suppliers (Retouren.json): read by change date, created and credited by the commands.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RetourenService : JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery, JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceQuery,
        JALRINIX.Contracts.ERP.Service.v5.IRetourenServiceCommand, JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceCommand
    {
        private readonly ErpData _data;
        public RetourenService(ErpData data) => _data = data;

        /// <summary>The returns with a position changed since the date, with those positions only.</summary>
        public List<RetoureDtoV2> GetRetourenModifiedSince(DateTime since) =>
            _data.Read<List<RetoureDtoV2>>("Retouren")
                .Select(r => { r.Positionen = r.Positionen.Where(p => p.BearbeitetAm >= since).ToList(); return r; })
                .Where(r => r.Positionen.Any()).ToList();

        List<RetoureDtoV1> JALRINIX.Contracts.ERP.Service.v1.IRetourenServiceQuery.GetRetourenModifiedSince(DateTime since) =>
            GetRetourenModifiedSince(since).Select(r => new RetoureDtoV1
            {
                VorgangsNummer = r.VorgangsNummer, ExterneNummer = r.ExterneNummer, LieferantGpNr = r.LieferantGpNr ?? 0, Lieferant = r.Lieferant, IDF = r.IDF, GHKennung = r.GHKennung,
                Positionen = r.Positionen.Select(p => new RetourePositionDtoV1
                {
                    VorgangsPositionNummer = p.VorgangsPositionNummer, ErstelltAm = p.ErstelltAm, BearbeitetAm = p.BearbeitetAm, IstGutgeschrieben = p.IstGutgeschrieben,
                    ArtikelTypNr = p.ArtikelTypNr ?? 0, PZN = p.PZN, Bezeichnung = p.Bezeichnung, MengeRetoure = p.MengeRetoure,
                    MengeRetoureNaturalrabatt = p.MengeRetoureDavonNaturalrabatt, MengeRetoureUEV = p.MengeRetoureDavonUEV, Grund = p.Grund,
                }).ToList(),
            }).ToList();

        /// <summary>Stores the return under the next process number, its positions dated now.</summary>
        public RetoureDtoV2 CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId) =>
            _data.Change<List<RetoureDtoV2>, RetoureDtoV2>("Retouren", retouren =>
            {
                var now = DateTime.Now;
                retoureDto.VorgangsNummer = "R" + (retouren.Count + 1).ToString("D6");
                foreach (var p in retoureDto.Positionen)
                {
                    p.ErstelltAm = now;
                    p.BearbeitetAm = now;
                }
                retouren.Add(retoureDto);
                return retoureDto;
            });

        public RetoureDtoV2 CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId) => CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId);

        public void SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retoureDtoPK, string erpUserId) =>
            _data.Change<List<RetoureDtoV2>, bool>("Retouren", retouren =>
            {
                var retoure = retouren.FirstOrDefault(r => r.VorgangsNummer == retoureDtoPK.VorgangsNummer)
                    ?? throw new FaultException<JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException>(
                        new JALRINIX.Contracts.ERP.Exceptions.ElementNotFoundException("Retoure", retoureDtoPK.VorgangsNummer), "Retoure " + retoureDtoPK.VorgangsNummer + " unbekannt");
                var nummern = new HashSet<int>(retoureDtoPK.Positionen.Select(p => p.VorgangsPositionNummer));
                foreach (var p in retoure.Positionen.Where(p => nummern.Contains(p.VorgangsPositionNummer)))
                {
                    p.IstGutgeschrieben = true;
                    p.BearbeitetAm = DateTime.Now;
                }
                return true;
            });

        CreateRetoureResultDtoV1 JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceCommand.CreateLieferantenRetoureOhneEntgelt(RetoureDtoV2 retoureDto, string erpUserId) =>
            Created(CreateLieferantenRetoureOhneEntgelt(retoureDto, erpUserId));

        CreateRetoureResultDtoV1 JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceCommand.CreateRueckrufRetoure(RetoureDtoV2 retoureDto, string erpUserId) =>
            Created(CreateRueckrufRetoure(retoureDto, erpUserId));

        void JALRINIX.Contracts.ERP.Service.v6.IRetourenServiceCommand.SetRetourenPositionAsGutgeschrieben(RetoureDtoV2 retourenPositionDtoPk, string erpUserId, string belegnummer, decimal wert) =>
            SetRetourenPositionAsGutgeschrieben(retourenPositionDtoPk, erpUserId);

        /// <summary>Every position is taken: no position has an error.</summary>
        private static CreateRetoureResultDtoV1 Created(RetoureDtoV2 retoure) =>
            new CreateRetoureResultDtoV1 { CreatedRetoure = retoure, PositionsWithErrors = retoure.Positionen.Select(p => (Exception)null).ToList() };
    }

    /// <summary>Goods receipts (Wareneingaenge.json) and backorders (Rueckstaende.json); orders for backorders go to Bestellungen.json.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class WareneingangsService : JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceQuery,
        JALRINIX.Contracts.ERP.Service.v5.IWareneingangsServiceCommand, JALRINIX.Contracts.ERP.Service.v6.IWareneingangsServiceCommand
    {
        private readonly ErpData _data;
        public WareneingangsService(ErpData data) => _data = data;

        public List<WareneingangDtoV1> GetWareneingaengeModifiedSince(DateTime since) =>
            _data.Read<List<WareneingangDtoV1>>("Wareneingaenge").Where(w => w.BearbeitetAm >= since).ToList();

        public WareneingangDtoV1 FindOneByKey(WareneingangDtoV1 wareneingang) =>
            _data.Read<List<WareneingangDtoV1>>("Wareneingaenge").FirstOrDefault(w => w.VorgangsNummer == wareneingang.VorgangsNummer);

        public List<WareneingangDtoV1> GetRueckstaende() => _data.Read<List<WareneingangDtoV1>>("Rueckstaende");

        public void CreateOrderForRueckstand(IList<RueckstandEntryDtoV1> createOrder, string erpUserId) =>
            _data.Change<List<BestellungData>, bool>("Bestellungen", bestellungen =>
            {
                bestellungen.Add(new BestellungData { ErpUserId = erpUserId, Datum = DateTime.Now, Positionen = createOrder.ToList() });
                return true;
            });

        /// <summary>Sets the ordered quantity of each backorder position to the entry's quantity; a quantity of 0 cancels the position.</summary>
        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId) =>
            _data.Change<List<WareneingangDtoV1>, bool>("Rueckstaende", rueckstaende =>
            {
                foreach (var entry in updateRueckstand)
                {
                    foreach (var rueckstand in rueckstaende.Where(r => r.VorgangsNummer == entry.VorgangsNummer))
                    {
                        rueckstand.Positionen.Where(p => p.VorgangsPositionNummer == entry.VorgangsPositionNummer).ToList()
                            .ForEach(p => p.MengeBestellt = entry.Menge);
                        rueckstand.Positionen.RemoveAll(p => p.MengeBestellt == 0);
                        rueckstand.BearbeitetAm = DateTime.Now;
                    }
                }
                rueckstaende.RemoveAll(r => !r.Positionen.Any());
                return true;
            });
    }
}
