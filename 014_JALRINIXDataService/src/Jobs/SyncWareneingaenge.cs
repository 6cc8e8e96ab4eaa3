using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.Modules.ERP;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALRINIX.DataService.Jobs
{
	/// <summary>
	/// Lädt periodisch Wareneingänge aus dem ERP.
	/// </summary>
	[PeriodicJobWithPrecondition.SyncMustBeActiveErp]
	[PeriodicJobWithPrecondition.IDFMustBeValid]
	[PeriodicJobWithPrecondition.NotInNachtmodus]
	[PeriodicJobWithPrecondition.RequiresGHKennung]
	public class SyncWareneingaenge : PeriodicJobWithPrecondition
	{
		private readonly IAlphascheinMatchDao _alphascheinMatchDao;
		private readonly IWareneingangDao _wareneingangDao;
		private readonly IWareneingangPositionDao _wareneingangPositionDao;
		private readonly IWareneingangService _wareneingangService;
		private readonly IErpService _erpService;
		private readonly ITransactionManagerSingleDS _txManager;
		private readonly ISyncStateDao _syncStateDao;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="wareneingangDao">Wareneingang-DAO.</param>
		/// <param name="wareneingangPositionDao">WareneingangPosition-DAO.</param>
		/// <param name="wareneingangService">WareneingangService.</param>
		/// <param name="erpService">ERP-Service.</param>
		/// <param name="txManager">Transaction-Manager.</param>
		public SyncWareneingaenge(
			IWareneingangDao wareneingangDao,
			IWareneingangPositionDao wareneingangPositionDao,
			IWareneingangService wareneingangService,
			IErpService erpService,
			ITransactionManagerSingleDS txManager,
			IAlphascheinMatchDao alphascheinMatchDao,
			ISyncStateDao syncStateDao
		)
		{
			_wareneingangDao = wareneingangDao ?? throw new ArgumentNullException(nameof(wareneingangDao));
			_wareneingangPositionDao = wareneingangPositionDao ?? throw new ArgumentNullException(nameof(wareneingangPositionDao));
			_wareneingangService = wareneingangService ?? throw new ArgumentNullException(nameof(wareneingangService));
			_erpService = erpService ?? throw new ArgumentNullException(nameof(erpService));
			_txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
			_alphascheinMatchDao = alphascheinMatchDao ?? throw new ArgumentNullException(nameof(alphascheinMatchDao));
			_syncStateDao = syncStateDao ?? throw new ArgumentNullException(nameof(syncStateDao));
		}

		#region PeriodicJobWithPrecondition

		/// <summary>
		/// Synchronisationstyp, der von diesem Job unterstützt wird.
		/// </summary>
		protected override SyncStatePoco.SyncTypeEnum? SyncType => SyncStatePoco.SyncTypeEnum.SyncWareneingaenge;

		#endregion
		#region IPeriodicJob

		/// <inheritdoc/>
		protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
		{
			// The sync starts at the later of the newest stored WaWi edit date and the configured
			// start date. Max over nullable dates skips nulls, so either one may be missing, but
			// .Value throws if both are null.
			var lastSyncDate =
				new List<DateTime?>() { _wareneingangDao.FindNewestWawiBearbeitetAm(), Einstellungen.StartDatum }.Max().Value;

			// Daten vom ERP holen
			var wareneingaenge = _erpService.GetWareneingaengeModifiedSince(lastSyncDate);

			Logger.LogInformation("Importiere {0} Wareneingänge seit {1}.", wareneingaenge.Count, lastSyncDate);

			// Zero-quantity lines are dropped before the back-references are set, so only lines
			// that are kept point to their receipt.
			foreach (var wareneingang in wareneingaenge)
			{
				// Entfernte Positionen entsorgen
				wareneingang.Positionen = wareneingang.Positionen.Where(wep => wep.Menge != 0).ToList();

				// Fremdschlüssel sind nicht immer gesetzt, weil der ERP-Service das nicht anbietet
				foreach (var wareneingangPosition in wareneingang.Positionen)
				{
					// This head reference is what ties each position to its receipt when the
					// positions are inserted below.
					wareneingangPosition.Kopf = wareneingang;
				}
			}

			// Wareneingänge mit leeren Positionslisten löschen -> Die können nicht eingebucht werden.
			wareneingaenge = wareneingaenge.Where(we => we.Positionen.Any()).ToList();

			_wareneingangService.SplitPositionenMitMixedNR(wareneingaenge);

			// 1. Neue Wareneingänge in die lokale DB eintragen. Dabei auch einen neuen Alpscheinmatch eintragen
			_txManager.BeginTransaction(IsolationLevel.RepeatableRead);
			// A failure anywhere in this block rolls back the receipts, positions and matches
			// together. A receipt whose Vorgangsnummer is already stored is skipped, not updated.
			try
			{
				// Immutables oder noch-nicht-umgestellte IMMUTABLE Wareneingänge in einer 1:1-Beziehung, können hier
				// gefahrlos gefiltert werden.
				// Denn es kann nicht sein, dass ein mutabler und ein immutabler Wareneingang die gleiche Vorgangsnummer haben.
				var neueWareneingaenge = wareneingaenge
					.Where(we => _wareneingangDao.FindOneByVorgangsnummer(we.Vorgangsnummer) == null)
					.ToList();

				// The insert order is receipts, then positions, then matches, so each later insert
				// can refer to rows from the earlier one.
				_wareneingangDao.Insert(neueWareneingaenge);

				// This is a lazy query that is enumerated twice, for the positions and for the
				// matches. Both passes yield the same positions only while neueWareneingaenge and
				// their Positionen lists stay unchanged in between.
				var allPositionsToInsert = neueWareneingaenge.SelectMany(we => we.Positionen);

				_wareneingangPositionDao.Insert(allPositionsToInsert);

				// Jede WareneingangPosition in einen Alphascheinmatch umwandeln
				_alphascheinMatchDao.Insert(allPositionsToInsert.Select(wep => new AlphascheinMatchPoco()
				{
					WareneingangPosition = wep, Menge = wep.Menge
				}));
				_txManager.CommitTransaction();
			}
			catch (Exception e)
			{
				// lastSyncDate is read from stored receipts, so after a rollback the next run
				// fetches the same range again.
				_txManager.RollbackTransaction();
				Logger.LogError(e, "Fehler beim Synchronisieren der Wareneingänge");
				throw;
			}

			return JobResult.CreateSuccess();
		}

		/// <inheritdoc/>
		public override void Dispose()
		{ }

		#endregion
	}
}
