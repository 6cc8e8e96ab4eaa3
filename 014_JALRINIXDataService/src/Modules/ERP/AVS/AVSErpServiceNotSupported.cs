using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.DataService.Modules.ERP.IErpServiceData;

namespace JALRINIX.DataService.Modules.ERP.AVS
{
    /// <summary>
    /// The operations AVS does not offer; their _IsSupported answers No_NotByThisKind or
    /// No_NoOpInThisErpType, and a call anyway is refused.
    /// </summary>
    partial class AVSErpService
    {
        public RetoureCreated CreateLieferantenRetoureOhneEntgelt(List<RetourePoco> retoure, string erpUserId)
            => throw new NotSupportedException($"{nameof(CreateLieferantenRetoureOhneEntgelt)} wird von AVS nicht unterstützt.");

        public RetoureCreated CreateLieferantenRetoureRueckruf(List<RetourePoco> retoure, string erpUserId)
            => throw new NotSupportedException($"{nameof(CreateLieferantenRetoureRueckruf)} wird von AVS nicht unterstützt.");

        public void SetRetourenPositionAsGutgeschrieben(RetourePoco retoureWaWiPk, string erpUserId, string belegnummer, decimal wert)
            => throw new NotSupportedException($"{nameof(SetRetourenPositionAsGutgeschrieben)} ist bei AVS nicht nötig.");

        public WareneingangPoco FindOneByKey(WareneingangPoco wareneingang)
            => throw new NotSupportedException($"{nameof(FindOneByKey)} wird von AVS nicht unterstützt.");

        public List<LieferantPoco> GetAllGrosshandelsLieferanten()
            => throw new NotSupportedException($"{nameof(GetAllGrosshandelsLieferanten)} wird von AVS nicht unterstützt.");

        public void UpdateRueckstand(IList<RueckstandEntryDtoV1> updateRueckstand, string erpUserId)
            => throw new NotSupportedException($"{nameof(UpdateRueckstand)} wird von AVS nicht unterstützt.");
    }
}
