/*
 * Common reconciliation element whose net value, Id, document date, number and RekoLieferant are
 * all settable, with optional gross and MWSt amounts.
 */
using System;

namespace JALRINIX.Common.Model.Poco {
    public interface IRekoElement {
        Decimal           Wert          { get; set; }
        Int32             Id            { get; set; }
        Decimal?          WertBrutto    { get; set; }
        Decimal?          WertMWSt      { get; set; }
        DateTime          Belegdatum    { get; set; }
        String            Belegnummer   { get; set; }
        ArchiveNodePoco   RekoLieferant { get; set; }
    }
}
