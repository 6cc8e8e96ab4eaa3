/*
 * Fetches sum records for a credit note, an invoice or a daily delivery note from the DAO. The
 * three typed finders pass straight through to the DAO, and FindBYFKeyBeleg picks one of them from
 * the receipt's runtime type and sorts the result by SummenTyp.
 */
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Obleza.DB;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.Common.Services.Impl
{
    public class BelegSummenService : IBelegSummenService
    {
        readonly IBelegSummenDao _belegSummenDao;
        private readonly ITransactionManagerSingleDS _txManager;

        public BelegSummenService(IBelegSummenDao belegSummenDao, ITransactionManagerSingleDS txManager)
        {
            _belegSummenDao = belegSummenDao;
            _txManager = txManager;
        }

        public ICollection<BelegSummenPoco> FindByFKeyGutschrift(GutschriftPoco foreignKey, bool includeRelations)
        {
            return _belegSummenDao.FindByFKeyGutschrift(foreignKey, includeRelations);
        }

        public ICollection<BelegSummenPoco> FindByFKeyRechnung(RechnungPoco foreignKey, bool includeRelations)
        {
            return _belegSummenDao.FindByFKeyRechnung(foreignKey, includeRelations);
        }

        public ICollection<BelegSummenPoco> FindByFKeyTageslieferschein(TageslieferscheinPoco foreignKey, bool includeRelations)
        {
            return _belegSummenDao.FindByFKeyTageslieferschein(foreignKey, includeRelations);
        }

        /// <summary>
        /// The checks compare exact runtime types, so a subclass of one of the three receipt
        /// classes matches none of them. A null foreignKey throws when GetType is called.
        /// </summary>
        public ICollection<BelegSummenPoco> FindBYFKeyBeleg(IRekoElement foreignKey, bool includeRelations)
        {
            if (foreignKey.GetType() == typeof(TageslieferscheinPoco))
            {
                return FindByFKeyTageslieferschein((TageslieferscheinPoco)foreignKey, includeRelations).OrderBy(bs => bs.SummenTyp).ToList();
            }
            else if (foreignKey.GetType() == typeof(RechnungPoco))
            {
                return FindByFKeyRechnung((RechnungPoco)foreignKey, includeRelations).OrderBy(bs => bs.SummenTyp).ToList();
            }
            else if (foreignKey.GetType() == typeof(GutschriftPoco))
            {
                return FindByFKeyGutschrift((GutschriftPoco)foreignKey, includeRelations).OrderBy(bs => bs.SummenTyp).ToList();
            }
            // Any other IRekoElement type gives null, not an empty collection, so callers must
            // check for null.
            return null;
        }
    }
}
