using QUAVABEX.DataModel;
using JALRINIX.Common.Model.Poco;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// Datenbankzugriff für AktionenSessionPoco ohne Datenbank, sondern direkt im Arbeitsspeicher.
    /// Die Daten gehen beim Schließen der Anwendung verloren.
    /// </summary>
    public partial class AktionenSessionDao : IAktionenSessionDao
    {

        #region  Dependencies

        /// <summary>
        /// Die Datenquelle, welche simulierte Datenbank-Tabellen bereitstellt.
        /// </summary>
        private IMemorySource _memorySource;

        #endregion

        /// <summary>
        /// Der aktuelle nächste Wert für die PrimaryKey-Spalte Id.
        /// </summary>
        private int _currentId;

        public AktionenSessionDao(IMemorySource memorySource)
        {

            _memorySource = memorySource;

            // Der nächste Id-Wert wird aus den vorhandenen Daten ermittelt.
            if (_memorySource.AktionenSessionPocos.Any())
            {
                // Continues after the highest existing Id, e.g. stored Ids 3 and 7 give 8, even if
                // numbers in between are unused.
                _currentId = _memorySource.AktionenSessionPocos.Max(m => m.Id) + 1;
            }
            // Covers an empty source (field stays 0) and sources whose highest Id is negative.
            if (_currentId < 1) //0 wäre ungültig
            {
                _currentId = 1;
            }

        }


        /// <summary>
        /// Liest alle AktionenSession.
        /// </summary>
        /// <returns>
        /// Instanzen des AktionenSessionPoco.
        /// </returns>
        public ICollection<AktionenSessionPoco> ReadAll(bool includeRelations = true)
        {
            // Returns copies, so callers can modify the result without affecting the stored
            // sessions. includeRelations is ignored here.
            return _memorySource.AktionenSessionPocos.Select(a => a.Copy()).ToList();
        }

        /// <summary>
        /// Schreibt einen Datensatz zu Datenquelle.
        /// </summary>
        /// <param name="poco">
        /// Eine Instanz von <see cref="AktionenSessionPoco"/>, in dem die neuen Werte des Datensatzes eingetragen
        /// sind. Der Primärschlüssel wird beim Einfügen fortlaufend vergeben.
        /// </param>
        public void Insert(AktionenSessionPoco poco)
        {
            // Any Id already set on the poco is overwritten; the caller's instance itself is
            // stored, not a copy.
            poco.Id = _currentId++;
            _memorySource.AktionenSessionPocos.Add(poco);
        }

        public AktionenSessionPoco GetNewestSessionWithState(AktionenSessionStatus state)
        {
            // Returns null if no session has the given state.
            return ReadAll(false).Where(s => s.Status == state).OrderByDescending(s => s.Start).FirstOrDefault();
        }

        public ICollection<AktionenSessionPoco> GetAllSessionsWithState(AktionenSessionStatus state)
        {
            return ReadAll(false).Where(s => s.Status == state).OrderByDescending(s => s.Start).ToList();
        }

        public ICollection<AktionenSessionPoco> GetInactiveSessions(DateTime? from, DateTime? to)
        {
            // Unlike ReadAll, this returns the stored instances rather than copies, so changes to
            // them alter the in-memory data. A null bound is open: from=null means no lower limit,
            // to=null means no upper limit, and both ends are inclusive.
            return _memorySource.AktionenSessionPocos.Where(s => s.Status != AktionenSessionStatus.Aktiv && s.Start >= (from ?? DateTime.MinValue) && s.Start <= (to ?? DateTime.MaxValue )).ToList();
        }
    }
}
