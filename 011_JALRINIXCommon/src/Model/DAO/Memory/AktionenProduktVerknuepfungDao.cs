using System.Collections.Generic;
using System.Linq;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// AktionenProduktVerknuepfungPoco DAO.
    /// </summary>
    public partial class AktionenProduktVerknuepfungDao : IAktionenProduktVerknuepfungDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// Constructor. Creates a new standright AktionenProduktVerknuepfungDao.
        /// </summary>
        /// <param name="memorySource">
        /// Memory Source.
        /// </param>
        public AktionenProduktVerknuepfungDao(IMemorySource memorySource)
        {
            // The source is stored as given, without a null check.
            _memorySource = memorySource;
        }

        /// <summary>
        /// Read all.
        /// </summary>
        public ICollection<AktionenProduktVerknuepfungPoco> ReadAll(bool includeRelations = true)
        {
            // Hands out the store's own collection; edits to it change the store.
            return _memorySource.AktionenProduktVerknuepfungPocos;
        }

        /// <summary>
        /// Find by Foreign Key ZuAktionenSession
        /// </summary>
        public ICollection<AktionenProduktVerknuepfungPoco> FindByFKeyZuAktionenSession(AktionenSessionPoco foreignKey, bool includeRelations)
        {
            // Compares sessions with EqualsKey, and returns stored instances rather
            // than copies.
            return _memorySource.AktionenProduktVerknuepfungPocos.Where(v => v.ZuAktionenSession != null && v.ZuAktionenSession.EqualsKey(foreignKey)).ToList();
        }
    }
}
