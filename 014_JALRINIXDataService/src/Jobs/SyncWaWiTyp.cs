using System;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.DAL.WaWiTypErmittlung;
using JALRINIX.DataService.Modules.ERP.AVS;
using Obleza.DB;
using Microsoft.Extensions.Logging;
using Unity;

namespace JALRINIX.DataService.Jobs
{
	/// <summary>
	/// Ermittelt die WaWi, in dem DataService installiert ist, falls es noch nicht ermittelt wurde. 
	/// </summary>
	[PeriodicJobWithPrecondition.SyncMustBeActiveErp]
	[PeriodicJobWithPrecondition.NotInNachtmodus]
	public class SyncWaWiTyp : PeriodicJobWithPrecondition
	{
		private readonly ITransactionManagerSingleDS _txManager;
		/// <summary>
		/// The container is kept so task dependencies can be re-registered once the WaWi type is
		/// known.
		/// </summary>
		private readonly IUnityContainer _container;


		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="txManager">Transaction-Manager.</param>
		/// <param name="container">Abhängigkeitscontainer.</param>
		public SyncWaWiTyp(
			ITransactionManagerSingleDS txManager,
			IUnityContainer container)
		{
			_txManager = txManager ?? throw new ArgumentNullException(nameof(txManager));
			_container = container ?? throw new ArgumentNullException(nameof(container));
		}

		/// <inheritdoc />
		protected override SyncStatePoco.SyncTypeEnum? SyncType => null;

		/// <inheritdoc />
		protected override JobResult ExecuteUnchecked(PeriodicJobArgs args)
		{
			try
			{
				_txManager.BeginTransaction(IsolationLevel.RepeatableRead);

				var einstellungen = EinstellungenService.GetEinstellungen();

				// Detection only runs while the type is UNBEKANNT. If detection yields UNBEKANNT
				// again, that is stored and the next run tries again.
				if (einstellungen.WawiTyp == WawiTyp.Unbekannt)
				{
					var wawiType = GetMode(Logger, EinstellungenService);
					// The settings are reloaded after the checks, which use the settings service,
					// so the saved object reflects the current state.
					einstellungen = EinstellungenService.GetEinstellungen();
					einstellungen.WawiTyp = wawiType;
					Logger.LogDebug($"WaWi-Typ bestimmt: {wawiType}");

					EinstellungenService.Set(einstellungen);

					// This must come after Set, so the registrations see the newly stored WaWi
					// type.
					ServerMain.ConfigureTaskDependencies(_container, EinstellungenService);
				}

				_txManager.CommitTransaction();

			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Fehler beim Synchronisieren des WaWi-Typs.");
				_txManager.RollbackTransaction();
				throw;
			}

			return JobResult.CreateSuccess();
		}

		/// <inheritdoc />
		public override void Dispose()
		{
		}

		#region static Checks

		/// <summary>
		/// Prüft, ob es den angegebenen Service gibt und der aktuell läuft
		/// </summary>
		private static bool ServiceExistsAndIsRunning(string serviceName)
		{
			var svc = ServiceController.GetServices()
				.FirstOrDefault(s => s.ServiceName == serviceName);

			// A service that is installed but not running counts the same as a missing one.
			return svc != null && svc.Status == ServiceControllerStatus.Running;
		}

		/// <summary>
		/// Prüft, ob der AIT-Datenservice "AIT2DataService" läuft. Wenn ja, dann ist die WaWi AIT2.
		/// </summary>
		public static bool CheckAIT2Connection()
		{
			if (ServiceExistsAndIsRunning("AIT2DataService"))
				return true;

			return false;
		}

		/// <summary>
		/// Prüft, ob der AIT-Datenservice "AITDataService" läuft. Wenn ja, dann ist die WaWi AIT.
		/// </summary>
		public static bool CheckAITConnection()
		{
			if (ServiceExistsAndIsRunning("AITDataService"))
				return true;

			return false;
		}

		/// <summary>
		/// Prüft, ob eine Verbindung zur Apotronik-DB möglich ist. Wenn ja, dann ist die WaWi Apotronik. 
		/// </summary>
		public static bool CheckApoConnection(ILogger logger)
		{
			return ApoConnection.TestAPO(logger);
		}

		/// <summary>
		/// Prüft, ob eine Verbindung zur AVS möglich ist. Wenn ja, dann ist die WaWi AVS.
		/// </summary>
		public static bool CheckAVSConnection(ILogger logger, IEinstellungenService einstellungenService)
		{
			return AVSErpService.TestAVS(logger, einstellungenService);
		}

		/// <summary>
		/// Überprüft anhand der gestarteten Services, welche Waw--Software installiert ist und somit auch welche 
		/// API-Aufrufe getätigt werden müssen und welche unterstützt werden.
		/// Es wird geprüft auf AIT2, AIT, Apoteknik, AVS
		/// </summary>
		/// <returns>gibt falls die Zuordnung klappt, den WaWiTyp zurück</returns>
		public static WawiTyp GetMode(ILogger logger, IEinstellungenService einstellungenService)
		{
			// The first check that matches wins. If both AIT services run, the result is AIT2. The
			// service checks run before the AVS and Apotronik connection attempts.
			logger.LogDebug($"{"WaWi-Typ Überprüfung wird durchgeführt..."}");

			logger.LogDebug($"{"Prüfe auf WaWi-Typ: AIT2..."}");
			if (CheckAIT2Connection())
				return WawiTyp.AIT2;

			logger.LogDebug($"{"Prüfe auf WaWi-Typ: AIT..."}");
			if (CheckAITConnection())
				return WawiTyp.AIT;

			logger.LogDebug($"{"Prüfe auf WaWi-Typ: AVS..."}");
			if (CheckAVSConnection(logger, einstellungenService))
				return WawiTyp.AVS;

			logger.LogDebug($"{"Prüfe auf WaWi-Typ: Apotronik..."}");
			if (CheckApoConnection(logger))
				return WawiTyp.Apotronik;

			logger.LogDebug($"{"WaWi-Typ unbekannt..."}");
			return WawiTyp.Unbekannt;
		}

		#endregion
	}
}
