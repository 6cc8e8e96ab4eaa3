/*
 * Empties the database by resolving each DAO type from the Unity container and calling its
 * IResetData.DeleteAll, in the fixed sequence of _deleteOrder, inside one serializable
 * transaction. DeleteAll and DeleteAllWithUsers are presets over DeleteExcept that keep
 * configuration DAOs, and the first also keeps users. DeleteExcept rejects exclusions that are not
 * in the list, and on any failure it rolls back, logs and rethrows. IsDeleteDefined reports
 * whether a type is in the list.
 */
using JALRINIX.Common.Model.DAO;
using Obleza.DB.DAO;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace JALRINIX.Common.Services.Impl
{
    /// <summary>
    /// Service für die Löschung der Datenbank.
    /// 
    /// !!! Löschung von Änderungen muss immer über <paramref name="_deleteOrder"/> konfiguriert werden, die Angabe aller Löschobjekte ist in einer beliebigen Reihenfolge nicht zulässig!!!
    /// </summary>
    public class DatabaseService : IDatabaseService
    {
        readonly ILogger _logger;
        readonly Obleza.DB.ITransactionManagerSingleDS _txManager;
        readonly IUnityContainer _container;

        /// <summary>
        /// Erweitern diese immer um die vorhandenen DAOs, Reihenfolge beachten!
        /// </summary>
        readonly IEnumerable<Type> _deleteOrder;

        /// <summary>
        /// Ctor.
        /// </summary>
        public DatabaseService(ILogger logger, Obleza.DB.ITransactionManagerSingleDS txManager, IUnityContainer container)
        {
            _logger = logger;
            _txManager = txManager;
            _container = container;

            // Erweitern diese immer um die vorhandenen DAOs, Reihenfolge beachten!
            _deleteOrder = new List<Type>()
            {
                typeof(IDokumentDao),
                typeof(IBelegDao),
                typeof(IDokumentDBInfoDao),
                typeof(IAgendaDao),
                typeof(IEvidenzMatchDao),
                typeof(IEvidenzDao),
                typeof(IRetoureDao),
                typeof(IRueckrufChargeDao),
                typeof(IRueckrufDao),
                typeof(IRueckstandSAPInfoDao),
                typeof(IRueckstandSAPDao),
                typeof(IRueckstandWaWiDao),
                typeof(IArtikelNachfrageDao),
                typeof(IRueckstandKopfDao),
                typeof(IRueckstandSessionDao),
                typeof(IFibuExportBelegDao),
                typeof(IFibuExportDao),
                typeof(IBelegSummenDao),
                typeof(ITageslieferscheinMatchDao),
                typeof(IRechnungMatchDao),
                typeof(IAlphascheinBestellungDao),
                typeof(IAlphascheinMatchDao),
                typeof(IAlphascheinPositionZuschlagDao),
                typeof(IAlphascheinPositionDao),
                typeof(IAlphascheinDao),
                typeof(IGutschriftDao),
                typeof(ITageslieferscheinDao),
                typeof(IRechnungDao),
                typeof(IOblezaDokumentDao),
                typeof(IOblezaSyncStateDao),
                typeof(IWareneingangPositionDao),
                typeof(IWareneingangDao),

                // Achtung IUserDao, IEinstellungenDao und auch IDokumentDBInfoDao werden im Standardverfahren niemals gelöscht!
                typeof(IUserDao),
                typeof(IEinstellungenDao),
                typeof(ISyncStateDao),
                typeof(IArchiveNodeDao),
                typeof(IRekoLieferantConfigNameDao),
                typeof(IRekoLieferantConfigDao),
                typeof(IFibuParameterDao),

                typeof(IAktionenAuftragRabattDao),
                typeof(IKonditionStaffelDao),
                typeof(IKonditionDao),
                typeof(IKontraktPositionDao),
                typeof(IMischgruppeDao),
                typeof(IKontraktDao),
                typeof(IAbsatzstatistikDao),
                typeof(IAktionenBestellInfoDao),
                typeof(IAktionenProduktVerknuepfungDao),
                typeof(IAktionenAlternativeInSessionDao),
                typeof(IAktionenAuftragDao),
                typeof(IAktionenSessionDao),
                typeof(IEinstellungenAktionenDao),

                typeof(IFavoritenDao),
                typeof(IAktionenAlternativeDao),
            };
        }

        /// <inheritdoc />
        public void DeleteAll()
        {
            // Keeps eight DAOs: DB info, settings, users, FiBu parameters, action settings,
            // archive nodes and both supplier-config DAOs. The other 46 of the 54 listed types are
            // deleted.
            DeleteExcept(typeof(IDokumentDBInfoDao), typeof(IEinstellungenDao), typeof(IUserDao), typeof(IFibuParameterDao), typeof(IEinstellungenAktionenDao), typeof(IArchiveNodeDao), typeof(IRekoLieferantConfigDao), typeof(IRekoLieferantConfigNameDao));
        }

        public void DeleteAllWithUsers()
        {
            // Same set as DeleteAll minus IUserDao, so user data is deleted as well.
            DeleteExcept(typeof(IDokumentDBInfoDao), typeof(IEinstellungenDao), typeof(IFibuParameterDao), typeof(IEinstellungenAktionenDao), typeof(IArchiveNodeDao), typeof(IRekoLieferantConfigDao), typeof(IRekoLieferantConfigNameDao));
        }

        public void DeleteExcept(params Type[] resetDataToExclude)
        {
            try
            {
                // Serializable isolation with a single commit means either all tables are emptied
                // or none are.
                _txManager.BeginTransaction(System.Data.IsolationLevel.Serializable);
                var resetDataToExcludeSet = new HashSet<Type>(resetDataToExclude);
                // Where keeps the list's order, so the remaining types are deleted in the
                // configured sequence, for example IAlphascheinPositionDao before IAlphascheinDao.
                var deleteTypes = _deleteOrder.Where(t => !resetDataToExcludeSet.Contains(t)).ToList();
                // When every excluded type is listed, deleted plus excluded equals the list size:
                // 46 + 8 = 54. Excluding seven listed types and one unlisted type gives 47 + 8 =
                // 55, which is not 54. The HashSet collapses duplicate arguments first.
                if (_deleteOrder.Count() != deleteTypes.Count + resetDataToExcludeSet.Count)
                {
                    throw new ArgumentException("Folgende Typen können nicht vom Löschen ausgeschlossen werden da sie nicht in der Löschreihenfolge vorkommen. Typen: " + string.Join(", ", resetDataToExcludeSet.Except(_deleteOrder).Select(t => t.FullName)));
                }

                foreach (var type in deleteTypes)
                {
                    // Each type must be registered in the container and its instance must
                    // implement IResetData. Otherwise `as` yields null and the next line throws,
                    // which rolls back everything.
                    IResetData resetData = _container.Resolve(type, null) as IResetData;
                    resetData.DeleteAll();
                }

                _txManager.CommitTransaction();
            }
            catch (Exception e)
            {
                // This also runs for the ArgumentException above, because it is thrown after
                // BeginTransaction.
                _txManager.RollbackTransaction();
                _logger.LogError(e, "Fehler beim Bulk-Delete.");
                // Rethrowing keeps the original exception and stack for the caller after logging.
                throw;
            }
        }

        public bool IsDeleteDefined(Type type)
        {
            // A type counts only if it is itself in the list. A type is assignable from itself, so
            // the Any clause adds nothing once Contains holds. Passing a base interface such as
            // IResetData gives false, because Contains fails.
            return _deleteOrder.Contains(type) && _deleteOrder.Any(t => type.IsAssignableFrom(t));
        }
    }
}
