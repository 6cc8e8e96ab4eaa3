/*
 * Runs synchronisation jobs on an injected job scheduler for a set of entities chosen by the
 * caller, and reports which of those jobs the current setup can run. Sync turns the request into a
 * set and adds matching when any delivery-like entity is present. It then walks a fixed job table
 * in the table's own order, calling each selected job synchronously and collecting its result, and
 * raises all failures together at the end as one SyncException. SyncAll builds a request from
 * every enum value except the backorder and promotion entities and passes it to Sync.
 * GetVersionedCaps sorts an entity into the common sync service's entity groups and asks the
 * scheduler's CanExec checks, with Convert mapping their reasons.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Module.Logging;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.SyncService.Data;
using JALRINIX.Contracts.SyncService.Exceptions;
using JALRINIX.Contracts.SyncService.Service;
using JALRINIX.DataService.Jobs;
using Microsoft.Extensions.Logging;
using CommonSyncService = JALRINIX.Common.Services.Impl.SyncService;

namespace JALRINIX.DataService.Services
{
	public class SyncService : ISyncService
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Every job and every capability check goes through this scheduler. This class keeps no
		/// other state between calls.
		/// </summary>
		private readonly IJobScheduler _oblezaDigitalTaskScheduler;

		/// <summary>
		/// Both dependencies are required and a null throws at construction, so the other members
		/// never check them for null.
		/// </summary>
		public SyncService(ILogger logger, IJobScheduler oblezaDigitalTaskScheduler)
		{
			if (logger == null) throw new ArgumentNullException(nameof(logger));
			if (oblezaDigitalTaskScheduler == null) throw new ArgumentNullException(nameof(oblezaDigitalTaskScheduler));

			_logger = logger;
			_oblezaDigitalTaskScheduler = oblezaDigitalTaskScheduler;
		}

		public void Sync(List<SynchronizedEntityEnum> entitiesToSync)
		{
			// Duplicates collapse here and the caller's order is dropped, because the job table
			// below decides the execution order. A null list throws from ToImmutableHashSet before
			// any job runs.
			var entitiesImmutable = entitiesToSync.ToImmutableHashSet();
			// From here on only the set is read, so the MatchAll entry added below counts toward
			// what runs.
			entitiesToSync = null;

			// Despite its name, this list receives the result of every executed job, whether it
			// succeeded or not. The filter at the end picks out the errors.
			var collectErrors = new List<(SynchronizedEntityEnum entity, JobResult result)>();
			
			// Table order is execution order. A request of {Dokument, Alphaschein} runs
			// SyncAlphascheine, then PerformMatching (added below), then SyncDokumente. Each
			// wholesaler row wraps a lambda with a fixed supplier GUID and force: false, and
			// builds fresh job args on every call. The third element is only a log label. A
			// requested entity with no row here is skipped without notice.
			var actions = new List<(SynchronizedEntityEnum syncEntity, Func<JobResult> funcExec, string funcName)>
			              {
				              (SynchronizedEntityEnum.WaWiTyp, _oblezaDigitalTaskScheduler.SyncWaWiTyp, nameof(_oblezaDigitalTaskScheduler.SyncWaWiTyp))
			                  ,(SynchronizedEntityEnum.ApoInfo, _oblezaDigitalTaskScheduler.SyncApoInfo, nameof(_oblezaDigitalTaskScheduler.SyncApoInfo))
			                  ,(SynchronizedEntityEnum.Alphaschein, _oblezaDigitalTaskScheduler.SyncAlphascheine, "SyncOblezaDeliveries")
			                  ,(SynchronizedEntityEnum.Rechnung, _oblezaDigitalTaskScheduler.SyncRechnungen, "SyncOblezaInvoices")
			                  ,(SynchronizedEntityEnum.EPharmGH_JGM_Delivieries, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDeliveries(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhJacobyGuid.Guid)), "SyncEPharmGhDeliveries Jacoby")
			                  ,(SynchronizedEntityEnum.EPharmGH_KWI_Delivieries, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDeliveries(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhKwizdaGuid.Guid)), "SyncEPharmGhDeliveries Kwizda")
			                  ,(SynchronizedEntityEnum.EPharmGH_PHO_Delivieries, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDeliveries(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhPhoenixGuid.Guid)), "SyncEPharmGhDeliveries Phoenix")
			                  ,(SynchronizedEntityEnum.EPharmGH_RIC_Delivieries, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDeliveries(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhRichterGuid.Guid)), "SyncEPharmGhDeliveries Richter")
			                  ,(SynchronizedEntityEnum.Wareneingang, _oblezaDigitalTaskScheduler.SyncWareneingaenge, nameof(_oblezaDigitalTaskScheduler.SyncWareneingaenge))
			                  ,(SynchronizedEntityEnum.Retouren, _oblezaDigitalTaskScheduler.SyncRetouren, nameof(_oblezaDigitalTaskScheduler.SyncRetouren))
			                  ,(SynchronizedEntityEnum.RetourenPush, _oblezaDigitalTaskScheduler.SyncRetourenPush, nameof(_oblezaDigitalTaskScheduler.SyncRetourenPush))
			                  ,(SynchronizedEntityEnum.RetourenGutschreibenPush, _oblezaDigitalTaskScheduler.SyncRetourenGutschreibenPush, nameof(_oblezaDigitalTaskScheduler.SyncRetourenGutschreibenPush))
			                  ,(SynchronizedEntityEnum.MatchAll, _oblezaDigitalTaskScheduler.PerformMatching, "MatchAll")
			                  ,(SynchronizedEntityEnum.RueckstaendeSAP, _oblezaDigitalTaskScheduler.SyncRueckstaendeSAP, "SyncOblezaBackorders")
			                  ,(SynchronizedEntityEnum.RueckstaendePushSAP, _oblezaDigitalTaskScheduler.SyncRueckstaendePushSAP, "SyncOblezaBackorderCancellations")
			                  ,(SynchronizedEntityEnum.Rueckrufe, _oblezaDigitalTaskScheduler.SyncRueckrufe, "SyncOblezaBatchRecalls")
			                  ,(SynchronizedEntityEnum.RueckstaendeERP, _oblezaDigitalTaskScheduler.SyncRueckstaendeERP, nameof(_oblezaDigitalTaskScheduler.SyncRueckstaendeERP))
			                  ,(SynchronizedEntityEnum.RueckstaendePushERP, _oblezaDigitalTaskScheduler.SyncRueckstaendePushERP, nameof(_oblezaDigitalTaskScheduler.SyncRueckstaendePushERP))
			                  ,(SynchronizedEntityEnum.Aktionen, _oblezaDigitalTaskScheduler.SyncAktionen, "SyncOblezaAktionen")
			                  ,(SynchronizedEntityEnum.AktionenERP, _oblezaDigitalTaskScheduler.SyncAktionenERP, nameof(_oblezaDigitalTaskScheduler.SyncAktionenERP))
			                  ,(SynchronizedEntityEnum.AktionenBestellenPush, _oblezaDigitalTaskScheduler.SyncAktionenPushERP, nameof(_oblezaDigitalTaskScheduler.SyncAktionenPushERP))
			                  ,(SynchronizedEntityEnum.Dokument, _oblezaDigitalTaskScheduler.SyncDokumente, "SyncOblezaDocuments")
			                  ,(SynchronizedEntityEnum.EPharmGH_JGM_Documents, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDocuments(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhJacobyGuid.Guid)), "SyncEPharmGhDocumentsJacoby")
			                  ,(SynchronizedEntityEnum.EPharmGH_KWI_Documents, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDocuments(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhKwizdaGuid.Guid)), "SyncEPharmGhDocumentsKwizda")
			                  ,(SynchronizedEntityEnum.EPharmGH_PHO_Documents, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDocuments(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhPhoenixGuid.Guid)), "SyncEPharmGhDocumentsPhoenix")
			                  ,(SynchronizedEntityEnum.EPharmGH_RIC_Documents, () => _oblezaDigitalTaskScheduler.SyncEPharmGhDocuments(new PeriodicEPharmJobArgs(force: false, rekoLieferantGuid: ArchiveTreeService.GhRichterGuid.Guid)), "SyncEPharmGhDocumentsRichter")
			              };
			
			// Delivery, goods-receipt, return, invoice and wholesaler-delivery jobs pull MatchAll
			// in, so callers never need to request matching themselves. SyncEPharmGh_Flexx and
			// SyncEPharmGh_OblezaHost also trigger it here, although neither has an entry in the
			// action list.
			if ((entitiesImmutable.Contains(SynchronizedEntityEnum.Alphaschein)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.Wareneingang)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.Retouren)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.Rechnung)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_JGM_Delivieries)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_KWI_Delivieries)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_PHO_Delivieries)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_RIC_Delivieries)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_PHA_Delivieries)
			     || entitiesImmutable.Contains(SynchronizedEntityEnum.EPharmGH_HER_Delivieries)
			    )
			    && !entitiesImmutable.Contains(SynchronizedEntityEnum.MatchAll))
			{
				// ImmutableHashSet.Add returns a new set and leaves the old one unchanged. Without
				// the reassignment, MatchAll would not be added and PerformMatching would not run.
				entitiesImmutable = entitiesImmutable.Add(SynchronizedEntityEnum.MatchAll);
			}
			
			// Jobs run one after another on the calling thread. An error reported in a JobResult
			// does not stop later jobs. An exception thrown by funcExec leaves the method at once,
			// which skips that job's End log, the remaining jobs and the combined SyncException.
			foreach (var action in actions)
			{
				if (entitiesImmutable.Contains(action.syncEntity))
				{
					// PadRight fills the message to 90 characters. "Start Sync (Job: SyncApoInfo)
					// " is 30 characters long, so 60 asterisks follow it. Longer labels are not
					// cut. Start lines use '*' and end lines use '~'.
					_logger.LogInformation($"Start Sync (Job: {action.funcName}) ".PadRight(90, '*'));
					var result = action.funcExec();
					collectErrors.Add((action.syncEntity, result));
					_logger.LogInformation($"End Sync (Job: {action.funcName}) ".PadRight(90, '~'));
				}
			}
			
			// The exception is raised only after every selected job has run. It carries one entity
			// and message pair per failed job, in table order. With no errors the method returns
			// normally and the collected results are discarded.
			if (collectErrors.Any(x => x.result.Error != null)) 
				throw new SyncException(
					collectErrors
						.Where(x => x.result.Error != null)
						.Select(y => new Tuple<SynchronizedEntityEnum, string>(y.entity, y.result.Error.Message)));
		}

		public void SyncAll()
		{
			// Enum.GetValues returns every defined value, including MatchAll and entities that
			// have no row in Sync's job table. The HashSet collapses names that share a value.
			var allEnabledSyncJobs = new HashSet<SynchronizedEntityEnum>(Enum.GetValues(typeof(SynchronizedEntityEnum)).Cast<SynchronizedEntityEnum>());
			
			// These seven backorder and promotion entities are left out of a full run. A caller
			// can still request them through Sync directly.
			var ignore = new List<SynchronizedEntityEnum>()
			             {
				             SynchronizedEntityEnum.RueckstaendeERP
				             ,SynchronizedEntityEnum.RueckstaendeSAP
				             ,SynchronizedEntityEnum.RueckstaendePushERP
				             ,SynchronizedEntityEnum.RueckstaendePushSAP
				             ,SynchronizedEntityEnum.Aktionen
				             ,SynchronizedEntityEnum.AktionenERP
				             ,SynchronizedEntityEnum.AktionenBestellenPush
			             };

			// MatchAll is already in this request because it comes from the enum, so Sync does not
			// need to add it.
			this.Sync(allEnabledSyncJobs.Except(ignore).ToList());
		}
		
		public SyncActionSupportEnum GetVersionedCaps(SynchronizedEntityEnum syncAction)
		{
			// The groups are checked in the order SAP, ERP, EPharmGh, Match, so an entity found in
			// more than one group gets the first group's answer. In the SAP group only
			// RueckstaendePushSAP and Aktionen ask the scheduler, and every other SAP entity
			// reports Supported.
			if (CommonSyncService.SapEntities.Contains(syncAction))
			{
				switch (syncAction)
				{
					case SynchronizedEntityEnum.RueckstaendePushSAP:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncRueckstaendePushSAP());
					case SynchronizedEntityEnum.Aktionen:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncAktionen());
					default:
						return SyncActionSupportEnum.Supported;
				}
			}
			else if (CommonSyncService.ErpEntities.Contains(syncAction))
			{
				// In the ERP group, the push, backorder and promotion entities ask the scheduler,
				// while the four read entities listed below always report Supported.
				switch (syncAction)
				{
					case SynchronizedEntityEnum.RetourenPush:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncRetourenPush());

					case SynchronizedEntityEnum.RetourenGutschreibenPush:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncRetourenGutschreibenPush());
					
					case SynchronizedEntityEnum.RueckstaendeERP:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncRueckstaendeERP());
						
					case SynchronizedEntityEnum.RueckstaendePushERP:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncRueckstaendePushERP());

					case SynchronizedEntityEnum.Wareneingang:
					case SynchronizedEntityEnum.Retouren:
					case SynchronizedEntityEnum.ApoInfo:
					case SynchronizedEntityEnum.WaWiTyp:
						return SyncActionSupportEnum.Supported;
					
					case SynchronizedEntityEnum.AktionenBestellenPush:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncAktionenPushERP());
						
					case SynchronizedEntityEnum.AktionenERP:
						return Convert(_oblezaDigitalTaskScheduler.CanExecSyncAktionenERP());
					
					default:
						// An ERP entity without its own case is logged but still reported as
						// Supported. An entity outside every group instead ends with
						// NoNotPossible.
						_logger.LogUnhandledValue(syncAction);
						return SyncActionSupportEnum.Supported;
				}
			}
			else if (CommonSyncService.EPharmGhEntities.Contains(syncAction))
			{
				// Wholesaler and matching entities get no scheduler check.
				return SyncActionSupportEnum.Supported;
			}
			else if (CommonSyncService.MatchEntities.Contains(syncAction))
			{
				return SyncActionSupportEnum.Supported;
			}
			else
				_logger.LogUnhandledValue(syncAction, "Wert ist weder SAP-Entity, ERP-Entity oder EPharmGH-Entity.");
			// Only the final else reaches this line, because every other branch returns. An entity
			// that is in none of the groups is logged and reported as NoNotPossible.
			return SyncActionSupportEnum.NoNotPossible;
		}

		/// <summary>
		/// Takes the tuple returned by the scheduler's CanExec methods. When canExec is true the
		/// result is Supported whatever the reason says. Otherwise each known reason maps to
		/// exactly one support value.
		/// </summary>
		private SyncActionSupportEnum Convert((bool canExec, CannotExecuteReasonEnum reason) p)
		{
			if(p.canExec)
				return SyncActionSupportEnum.Supported;
			
			switch (p.reason)
			{
				case CannotExecuteReasonEnum.ErpTypeNoOpNecessary:
					return SyncActionSupportEnum.NoOpInThisErpType;
				
				case CannotExecuteReasonEnum.Nachtmodus:
					return SyncActionSupportEnum.NotWhileNachtmodus;
				
				case CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute:
					return SyncActionSupportEnum.Unavailable;
				
				case CannotExecuteReasonEnum.SettingsIncorrect:
					return SyncActionSupportEnum.NoSettingsIncorrect;
				
				case CannotExecuteReasonEnum.ErpTypeNotSupported:
					return SyncActionSupportEnum.NoNotInThisErpType;

				case CannotExecuteReasonEnum.ErpVersionNotSupported:
					return SyncActionSupportEnum.NoNotInThisErpVersion;				
				case CannotExecuteReasonEnum.None:
					// None means there is no reason, so pairing it with canExec false counts as
					// inconsistent. It is logged as unexpected and reported as NoNotPossible, the
					// same as a reason value that has no case here.
					_logger.LogUnexpectedValue(CannotExecuteReasonEnum.None, "Wird nicht als reason erwartet wenn canExec false ist.");
					return SyncActionSupportEnum.NoNotPossible;
				default:
					_logger.LogUnhandledValue(p.reason);
					return SyncActionSupportEnum.NoNotPossible;
			}
		}
	}
}
