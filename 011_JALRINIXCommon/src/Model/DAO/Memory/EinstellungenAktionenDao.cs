using System.Collections.Generic;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.DAO.Memory
{
    public class EinstellungenAktionenDao : IEinstellungenAktionenDao
    {
        /// <summary>
        /// Held from construction.
        /// </summary>
        private readonly IMemorySource _memorySource;

        public EinstellungenAktionenDao(IMemorySource memorySource)
        {
            _memorySource = memorySource;
        }

        #region IEinstellungenAktionenDao Members

        /// <summary>
        /// Ignores includeRelations and returns a newly built list and object on every call. A
        /// caller may change or extend the result without affecting what the next ReadAll call
        /// returns.
        /// </summary>
        public ICollection<EinstellungenAktionenPoco> ReadAll(bool includeRelations = true)
        {
            return new List<EinstellungenAktionenPoco>
            {
                new EinstellungenAktionenPoco
                {
                    // The only record has Id 1 and IsKeyOnly false, so it is marked as a full
                    // record rather than a key-only reference.
                    Id = 1,
                    IsKeyOnly = false,
                    Absatzsteigerungsfaktor = 1.1m,
                    Bevorratungszeit = 4,
                    EWE = 1,
                    EWG = 1,
                    LRE = 1,
                    LRG = 1,
                    RSE = 1,
                    RSG = 1
                }
            };
        }

        public EinstellungenAktionenPoco FindOneByKey(EinstellungenAktionenPoco poco, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public ICollection<EinstellungenAktionenPoco> FindByKey(IEnumerable<EinstellungenAktionenPoco> primaryKeys, bool includeRelations = true)
        {
            throw new System.NotImplementedException();
        }

        public void DeleteAll()
        {
            throw new System.NotImplementedException();
        }

        public void Insert(EinstellungenAktionenPoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Insert(IEnumerable<EinstellungenAktionenPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public bool Update(EinstellungenAktionenPoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Update(IEnumerable<EinstellungenAktionenPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        public void Delete(EinstellungenAktionenPoco poco)
        {
            throw new System.NotImplementedException();
        }

        public int Delete(IEnumerable<EinstellungenAktionenPoco> pocos)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
