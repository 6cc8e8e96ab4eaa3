/*
 * Implements IFibuExportService with fixed results and no state. Lookup methods return new empty
 * lists or a new default FibuExportPoco, while the methods that change exports or load a saved
 * export file throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services.IFibuExportServiceData;

namespace JALRINIX.Common.Services.Impl
{
    public class FibuExportServiceMock : IFibuExportService
    {
        public void FibuExportAufheben(IEnumerable<FibuExportPoco> fibuExporte, DateTime now, UserPoco user)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws before any tuple is built, so callers receive no agenda, message list or flag.
        /// </summary>
        public (AgendaPoco, List<string>, bool) FibuExportErledigen(FibuExportPoco fibuExport, DateTime now, UserPoco user)
        {
            throw new InvalidOperationException();
        }

        public List<FibuExportPoco> FindAll()
        {
            return new List<FibuExportPoco>();
        }

        /// <summary>
        /// The given key is ignored, and each call returns a fresh instance, so callers never
        /// receive null here.
        /// </summary>
        public FibuExportPoco FindByPkEager(FibuExportPoco primaryKey)
        {
            return new FibuExportPoco();
        }

        /// <summary>
        /// Both bounds are ignored, whether null or set.
        /// </summary>
        public List<FibuExportPoco> FindFiltered(DateTime? von, DateTime? bis)
        {
            return new List<FibuExportPoco>();
        }

        /// <summary>
        /// The out list must be assigned before returning, so callers always get an empty error
        /// list rather than null.
        /// </summary>
        public List<FibuExportService.BuchungssatzEingangsrechnung> GetBuchungsliste(List<IRekoElement> belege, out List<string> parameterErrorList)
        {
            parameterErrorList = new List<string>();
            return new List<FibuExportService.BuchungssatzEingangsrechnung>();
        }

        public List<FibuExportPoco> GetOffenenExport()
        {
            return new List<FibuExportPoco>();
        }

        public (FibuExportPoco, List<Attachment>) GetSavedFibuExportFile(FibuExportPoco pk)
        {
            throw new InvalidOperationException();
        }


        public void UpdateBemerkung(FibuExportPoco export)
        {
            throw new InvalidOperationException();
        }
    }
}
