/*
 * Provides favorite filter presets: a default preset built in memory, the stored list read through
 * the DAO and sorted, and create, update and delete, each wrapped in its own RepeatableRead
 * transaction on the shared transaction manager. Each write begins a transaction, calls the DAO
 * and commits. On any exception it rolls back and rethrows, so callers see the original error.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obleza.DB;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using Microsoft.Extensions.Logging;

namespace JALRINIX.Common.Services.Impl
{
    public class FavoritenService : IFavoritenService
    {
        private readonly ILogger _logger;
        private readonly IFavoritenDao _dao;
        private readonly ITransactionManagerSingleDS _txManager;

        public FavoritenService(ILogger logger, IFavoritenDao dao, ITransactionManagerSingleDS txManager)
        {
            _logger = logger;
            _dao = dao;
            _txManager = txManager;
        }
        
        /// <summary>
        /// Returns a new, unsaved preset on each call. It has an empty name, no search terms and
        /// filter Alle for all three lists. Sorting is Ekf for Sammelrabatte and Auftragsrabatte
        /// but Aktion for Abrufer.
        /// </summary>
        public FavoritenPoco GetDefaultFavoriten()
        {
            return new FavoritenPoco
            {
                Bezeichnung = "",
                SuchbegriffSammelrabatte = null,
                SchnellfilterSammelrabatte = AktionenSchnellfilterEnum.Alle,
                SortierungSammelrabatte = AktionenSortEnum.Ekf,
                SuchbegriffAuftragsrabatte = null,
                SchnellfilterAuftragsrabatte = AktionenSchnellfilterEnum.Alle,
                SortierungAuftragsrabatte = AktionenSortEnum.Ekf,
                SuchbegriffAbrufer = null,
                SchnellfilterAbrufer = AktionenSchnellfilterEnum.Alle,
                SortierungAbrufer = AktionenSortEnum.Aktion,
                IstSanodatFavorit = false
            };
        }

        public List<FavoritenPoco> GetFavoriten()
        {
            // Sorting on the negated flag puts presets with IstSanodatFavorit true first, because
            // false orders before true. Within each group, names sort ascending, so a flagged "Z"
            // comes before an unflagged "A".
            return _dao.ReadAll(true)
                .OrderBy(x => !x.IstSanodatFavorit)
                .ThenBy(x => x.Bezeichnung)
                .ToList();
        }

        /// <summary>
        /// Returns true only when the commit succeeds; a failure surfaces as the rethrown
        /// exception, never as false.
        /// </summary>
        public bool UpdateFavorit(FavoritenPoco favorit)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _dao.Update(favorit);
                _txManager.CommitTransaction();
            }
            catch (System.Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return true;
        }

        public FavoritenPoco CreateFavorit(FavoritenPoco favorit)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _dao.Insert(favorit);
                _txManager.CommitTransaction();
                // Hands back the same instance that was passed to Insert.
                return favorit;
            }
            catch (System.Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }
        }

        public bool DeleteFavorit(FavoritenPoco favorit)
        {
            try
            {
                _txManager.BeginTransaction(IsolationLevel.RepeatableRead);
                _dao.Delete(favorit);
                _txManager.CommitTransaction();
            }
            catch (System.Exception)
            {
                _txManager.RollbackTransaction();
                throw;
            }

            return true;
        }
    }
}
