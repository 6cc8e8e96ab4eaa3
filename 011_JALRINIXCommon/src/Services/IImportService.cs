using System;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO.Memory;

namespace JALRINIX.Common.Services
{
    public interface IImportService
    {
        /// <summary>
        /// splittWeNaturalrabattPos splits goods-receipt lines that carry free goods.
        /// </summary>
        void ImportWarenwirtschaft(IMemorySource memorySource, bool insertDao, bool splittWeNaturalrabattPos);

        /// <summary>
        /// In each import, insertDao controls whether data is stored and importFiles whether files
        /// are read from the given path; dtNow and jahr fix the date context.
        /// </summary>
        void ImportSAP(
            IMemorySource memorySource,
            bool insertDao,
            bool importFiles,
            string belegPfad,
            DateTime dtNow,
            int jahr);

        void ImportRueckruf(
            IMemorySource memorySource,
            bool insertDao,
            bool importFiles,
            string rueckrufePfad,
            DateTime dtNow,
            int jahr);

        void ImportAktionen(
            IMemorySource memorySource,
            bool insertDao,
            bool importFiles,
            string aktionenPfad);

        /// <summary>
        /// isDatendienstJob marks a run started as a job rather than by hand.
        /// </summary>
        void ImportDatendienst(
            IMemorySource memorySource,
            bool insertDao,
            bool importFiles,
            string datendienstPfad,
            bool isDatendienstJob);

        void ImportWawiDaten(
            IMemorySource memorySource,
            bool insertDao,
            bool importFiles,
            string wawiDatenPfad);

        /// <summary>
        /// Import von Aktions&Alternativ-Artikelnummern, welche im DefekturKZ mit Ausnahmekennzeichnung vorliegen
        /// Der Import-Inhalt wird aus der Memorysource ausgelesen
        /// </summary>
        /// <param name="memorySource"></param>
        /// <param name="typ">Aktions- oder Alternativtyp</param>
        void ImportAlternativen(IMemorySource memorySource, AktionenAlternativeTyp? typ);

        /// <summary>
        /// Export von Aktions&Alternativ-Artikelnummern, welche im DefekturKZ mit Ausnahmekennzeichnung vorliegen
        /// In die mitgegebene Memorysource wird der Export-Inhalt geschrieben
        /// </summary>
        /// <param name="memorySource"></param>
        /// <returns></returns>
        IMemorySource ExportAlternativen(IMemorySource memorySource, AktionenAlternativeTyp? typ);

        /// <summary>
        /// Each export writes into the given memory source; when none is passed, the returned one
        /// must be used.
        /// </summary>
        IMemorySource ExportFavoriten(IMemorySource memorySource = null);
        
        IMemorySource ExportFavAlt(IMemorySource memorySource = null);

        /// <summary>
        /// Reads direct suppliers from the memory source and adds them.
        /// </summary>
        void ImportAddDirektlieferanten(IMemorySource memorySource);
    }
}
