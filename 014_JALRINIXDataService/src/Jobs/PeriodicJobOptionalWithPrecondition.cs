/*
 * Lets a precondition-checked job answer whether it can run and, if not, why, as a
 * CannotExecuteReasonEnum. The constructor keeps only the inherited preconditions that have a
 * reason in KnownPreconditionsWithEnum. CanExecute reloads the settings and maps the first of
 * those that fails to its reason; if none fails, it defers to the derived CanExecuteUnchecked. Two
 * helpers turn an OperationSupportedEnum into a can-execute tuple or into a choice between manual
 * and automatic export.
 */
using JALRINIX.DataService.Modules.ERP;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model;
using JALRINIX.Common.Module.Logging;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Stellt Prädikate bereit.
    /// </summary>
    public abstract class PeriodicJobOptionalWithPrecondition : PeriodicJobWithPrecondition, IPeriodicJobOptional
    {
        /// <summary>
        /// Reason reported by CanExecute for each precondition type it may check. Types absent
        /// here, such as SyncMustBeActiveEPharmGhAttribute, are never run from CanExecute. That
        /// matters because that check throws on the null args CanExecute passes.
        /// </summary>
        internal static readonly ImmutableDictionary<Type, CannotExecuteReasonEnum> KnownPreconditionsWithEnum = new Dictionary<Type, CannotExecuteReasonEnum>
        {
            { typeof(SyncMustBeActiveSapAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(SyncMustBeActiveErpAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(RechnungskontrolleMustBeActiveAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(NotInNachtmodusAttribute), CannotExecuteReasonEnum.Nachtmodus },
            { typeof(WebserviceUrlMustBeValidAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(IDFMustBeValidAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(RequiresGHKennungAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
            { typeof(KnownWawiSystemAttribute), CannotExecuteReasonEnum.SettingsIncorrect },
        }.ToImmutableDictionary();

        /// <summary>
        /// Subset of conditionsToCheck that has a KnownPreconditionsWithEnum entry, in the same
        /// descending-priority order.
        /// </summary>
        protected readonly ImmutableList<Precondition> conditionsToCheckForCanExec;

        protected abstract (bool CanExecute, CannotExecuteReasonEnum Reason) CanExecuteUnchecked();

        /// <summary>
        /// Only Yes gives true, and each No_ value maps to its own ERP reason; for example,
        /// No_NotByThisVersion yields (false, ErpVersionNotSupported).
        /// </summary>
        protected static (bool success, CannotExecuteReasonEnum reason) CanExecuteConverter(OperationSupportedEnum support, ILogger logger)
        {
            switch (support)
            {
                case OperationSupportedEnum.Yes:
                    return (true, CannotExecuteReasonEnum.None);
                case OperationSupportedEnum.No_NotByThisKind:
                    return (false, CannotExecuteReasonEnum.ErpTypeNotSupported);
                case OperationSupportedEnum.No_NotByThisVersion:
                    return (false, CannotExecuteReasonEnum.ErpVersionNotSupported);
                case OperationSupportedEnum.No_NoOpInThisErpType:
                    return (false, CannotExecuteReasonEnum.ErpTypeNoOpNecessary);
                // An unlisted enum value is logged and reported as a failure rather than thrown.
                default:
                    LoggerHelper.LogUnhandledValue(logger, support);
                    return (false, CannotExecuteReasonEnum.UnhandledExceptionDuringCanExecute);
            }
        }

        public PeriodicJobOptionalWithPrecondition()
        {
            // Runs after the base constructor, so conditionsToCheck is already filled and sorted;
            // Where keeps that order.
            conditionsToCheckForCanExec = conditionsToCheck.Where(x => KnownPreconditionsWithEnum.ContainsKey(x.attribute.GetType())).ToImmutableList();
        }

        public (bool CanExec, CannotExecuteReasonEnum Reason) CanExecute()
        {
            // Reloads the settings so the predicates and CanExecuteUnchecked read current values.
            Einstellungen = EinstellungenService.GetEinstellungen();
            // The ?? stops calling predicates once one has failed, so the result is the attribute
            // of the highest-priority failing check, or null if all pass.
            var firstFailedCondition = conditionsToCheckForCanExec.Aggregate(seed: (PreconditionAttribute)null, (result, precondition) =>
            {
                return result ?? (precondition.predicate(this, null) != null ? precondition.attribute : null);
            });
            if (firstFailedCondition == null)
            {
                return CanExecuteUnchecked();
            }
            else
            {
                // This lookup cannot miss, because the constructor kept only attribute types that
                // are keys here. Example: a job with NotInNachtmodus, run in night mode, yields
                // (false, Nachtmodus).
                var enumLookedUp = KnownPreconditionsWithEnum[firstFailedCondition.GetType()];
                return (false, enumLookedUp);
            }
        }

        /// <summary>
        /// Reads Einstellungen.WawiTyp, so it relies on settings loaded by an earlier CanExecute or
        /// DoExecute.
        /// </summary>
        protected void ProcessDependingOnSupportedLevel<T>(OperationSupportedEnum supportedLevel, ILogger logger, T rueckstaendeReadyToPush, Action<T, string> exportManually, Action<T> exportAuto, string logActionName)
        {
            switch (supportedLevel)
            {
                case OperationSupportedEnum.No_NotByThisKind:
                    logger.LogWarning($"Wenn der Status für das {logActionName} No_NotByThisKind ist, sollte das Service keine exportierbaren Agenden anlegen.");
                    exportManually(rueckstaendeReadyToPush, null);
                    break;
                case OperationSupportedEnum.No_NotByThisVersion:
                    // The extra warning is only for AVS and Apotronik; every WawiTyp still goes to
                    // the manual export below.
                    if (Einstellungen.WawiTyp == WawiTyp.AVS || Einstellungen.WawiTyp == WawiTyp.Apotronik)
                    {
                        logger.LogWarning($"Der Status für das {logActionName} hat gemeldet, dass die Version der Schnittstellenimplementierung zu alt ist obwohl dies fürAVS/Apotronik nie zutreffen sollte, da wir die Komponente für den Zugriff auf das WaWi-System mit JALRINIX ausliefern.");
                    }
                    exportManually(rueckstaendeReadyToPush, $"Der {Einstellungen.WawiTyp} Datendienst hat eine zu alte Version.");
                    break;
                case OperationSupportedEnum.Yes:
                    exportAuto(rueckstaendeReadyToPush);
                    break;
                // Any other value, No_NoOpInThisErpType included, throws instead of exporting.
                default:
                    throw new InvalidOperationException($"Unbehandelter/Unbekannter Enumwert {supportedLevel}!");
            }
        }
    }
}
