using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.Impl;
using System;
using System.Collections.Generic;

namespace JALRINIX.Common.Services
{
    /// <summary>
	/// Service für Handling von FibuExport.
	/// </summary>
	public interface IFibuExportService
    {
        /// <summary>
        /// FindFiltered takes optional from and to dates; GetOffenenExport covers exports not yet
        /// completed.
        /// </summary>
        List<FibuExportPoco> FindAll();

        List<FibuExportPoco> GetOffenenExport();

        List<FibuExportPoco> FindFiltered(DateTime? von, DateTime? bis);

        FibuExportPoco FindByPkEager(FibuExportPoco primaryKey);

        (AgendaPoco agendaFibu, List<string> parameterErrors, bool footerMissing) FibuExportErledigen(FibuExportPoco fibuExport, DateTime now, UserPoco user);

        /// <summary>
        /// Fibu Export aufheben: GepruefterryKeyb wird auf "null" gesetzt.
        /// Die geöffnete Agenda wird gelöscht.
        /// </summary>
        /// <param name="fibuExport">FibuExport welcher aufgehoben werden soll</param>
        void FibuExportAufheben(IEnumerable<FibuExportPoco> fibuExporte, DateTime now, UserPoco user);

        (FibuExportPoco fibuExport, List<IFibuExportServiceData.Attachment> attachments) GetSavedFibuExportFile(FibuExportPoco pk);

        void UpdateBemerkung(FibuExportPoco export);

        /// <summary>
        /// Builds booking lines for the given documents; problems go to parameterErrorList instead
        /// of stopping the build.
        /// </summary>
        List<FibuExportService.BuchungssatzEingangsrechnung> GetBuchungsliste(List<IRekoElement> belege, out List<string> parameterErrorList);
    }
}
