using System.Collections.Generic;
using Obleza.DB.DAO;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    /// <summary>
    /// AktionenBestellInfoPoco DAO.
    /// </summary>
    public partial class AktionenBestellInfoDao : IAktionenBestellInfoDao
    {
        private IMemorySource _memorySource;

        /// <summary>
        /// Constructor. Creates a new standright AktionenBestellInfoDao.
        /// </summary>
        /// <param name="memorySource">
        /// Memory Source.
        /// </param>
        public AktionenBestellInfoDao(IMemorySource memorySource)
        {
            // Stored as given, with no null check, unlike the DAOs that hand out ids.
            _memorySource = memorySource;
        }

        /// <summary>
        /// Read all.
        /// </summary>
        public ICollection<AktionenBestellInfoPoco> ReadAll(bool includeRelations = true)
        {
            // Returns the store's own collection, not copies, so changes to it or its items reach
            // the store.
            return _memorySource.AktionenBestellInfoPocos;
        }
    }
}
