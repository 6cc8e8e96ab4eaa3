/*
 * Minimal invoice view with read-only document number, date, optional release number and storno
 * flag, plus a settable Id and RekoLieferant.
 */
using System;

namespace JALRINIX.Common.Model.Poco {
   public interface IRechnungPoco {
      int               Id                { get; set; }
      string            Belegnummer       { get; }
      DateTime          Belegdatum        { get; }
      int?              FreigegebenNummer { get; }
      bool              IsStorno          { get; }
      ArchiveNodePoco   RekoLieferant     { get; set; }
   }
}
