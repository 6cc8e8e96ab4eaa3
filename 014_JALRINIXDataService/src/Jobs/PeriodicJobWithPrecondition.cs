/*
 * Runs a job's class-level precondition attributes before its real work. The constructor reads the
 * PreconditionAttribute instances on the concrete job type, sorts them by Priority descending and
 * pairs each with its check from KnownPreconditions, dropping attributes that have none. DoExecute
 * reloads the settings and runs the checks in that order until one returns a JobResult. It returns
 * that result instead of calling ExecuteUnchecked. A check passes by returning null; a failing one
 * returns a JobResult saying why the run was skipped or failed.
 */
using Unity;
using JALRINIX.Common.Services;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.DataService.Jobs
{
    /// <summary>
    /// Stellt Prädikate bereit.
    /// </summary>
    public abstract class PeriodicJobWithPrecondition : PeriodicJobBase
    {
        /// <summary>
        /// Basisklasse für Precondition-Attribute.
        /// </summary>
        [AttributeUsage(AttributeTargets.Class)]
        public abstract class PreconditionAttribute : Attribute
        {
            /// <summary>
            /// Je Größer, desto früher bekommen wir Bescheid bzw. wird geprüft.
            /// </summary>
            public int Priority { get; }

            /// <summary>
            /// Initialisiert alle abgeleiteten Attributes.
            /// </summary>
            /// <param name="priority"></param>
            public PreconditionAttribute(int priority)
            {
                // Higher values are checked earlier; the attributes declared here use fixed values
                // from 6_000 to 10_002.
                Priority = priority;
            }
        }

        /// <summary>
        /// Für SAP-Abruf.
        /// </summary>
        public class SyncMustBeActiveSapAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public SyncMustBeActiveSapAttribute() : base(priority: 10_000) { }
        }

        /// <summary>
        /// Für ERP-Abruf.
        /// </summary>
        public class SyncMustBeActiveErpAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public SyncMustBeActiveErpAttribute() : base(priority: 10_001) { }
        }
        
        /// <summary>
        /// Für ePharmGH-Abruf.
        /// </summary>
        public class SyncMustBeActiveEPharmGhAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public SyncMustBeActiveEPharmGhAttribute() : base(priority: 10_002) { }
        }

        /// <summary>
        /// Für Rechnungskontrolle.
        /// </summary>
        public class RechnungskontrolleMustBeActiveAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public RechnungskontrolleMustBeActiveAttribute() : base(priority: 9_500) { }
        }

        /// <summary>
        /// Benötigt!
        /// </summary>
        public class NotInNachtmodusAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public NotInNachtmodusAttribute() : base(priority: 9_000) { }
        }

        /// <summary>
        /// Webserive-URL ist ausgefüllt.
        /// </summary>
        public class WebserviceUrlMustBeValidAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public WebserviceUrlMustBeValidAttribute() : base(priority: 8_010) { }
        }

        /// <summary>
        /// IDF ist ausgefüllt.
        /// </summary>
        public class IDFMustBeValidAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public IDFMustBeValidAttribute() : base(priority: 8_000) { }
        }

        /// <summary>
        /// Muss wahr sein.
        /// </summary>
        public class RequiresGHKennungAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public RequiresGHKennungAttribute() : base(priority: 7_000) { }
        }

        /// <summary>
        /// Muss wahr sein.
        /// </summary>
        public class KnownWawiSystemAttribute : PreconditionAttribute
        {
            /// <summary>
            /// Initialisiert das Attribut mt einem Standardwert.
            /// </summary>
            public KnownWawiSystemAttribute() : base(priority: 6_000) { }
        }

        /// <summary>
        /// Check for each known attribute type, called with the job and the run's args. The
        /// feature-switch and night-mode checks return results with MarkAsCompleted true. The
        /// missing-URL, missing-IDF, missing-GHKennung and unknown-WaWi checks return
        /// MarkAsCompleted false, which DoExecute turns into an error.
        /// </summary>
        private static readonly ImmutableDictionary<Type, Func<PeriodicJobWithPrecondition, PeriodicJobArgs, JobResult>> KnownPreconditions = new Dictionary<Type, Func<PeriodicJobWithPrecondition, PeriodicJobArgs, JobResult>>
        {
            {
                typeof(SyncMustBeActiveSapAttribute),
                (thiz, _) =>
                {
                    // Reads Einstellungen, which DoExecute or CanExecute loads right before
                    // running the checks.
                    if (!thiz.Einstellungen.SapWebserviceActive)
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = true,
                            BeSilent = false,
                            Status = "Sync (SAP Webservice-Abruf) deaktiviert",
                        };
                    }
                    // Returning null is the pass signal, so the chain in DoExecute moves on to the
                    // next check.
                    return null;
                }
            },
            {
                typeof(SyncMustBeActiveErpAttribute),
                (thiz, _) =>
                {
                    if (!thiz.Einstellungen.ErpWebserviceActive)
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = true,
                            BeSilent = false,
                            Status = "Sync (ERP Webservice-Abruf) deaktiviert",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(SyncMustBeActiveEPharmGhAttribute),
                (thiz, args) =>
                {
                    // The only check that uses args. It looks up the supplier node by
                    // RekoLieferantGuid in the archive tree and tests that supplier's own
                    // WebserviceActive flag, not a global setting.
                    if (args is PeriodicEPharmJobArgs epArgs)
                    {
                        var lieferant = thiz.EinstellungenService.GetArchiveTreeModel(
                                withConfigNames: false
                            )
                            .GetNodeWithGuid(epArgs.RekoLieferantGuid)
                            .RekoLieferantConfig;
                        // The skip status names both the GUID and the supplier's configured name.
                        if (!lieferant.WebserviceActive)
                        {
                            return new JobResult
                            {
                                ActionResult = false,
                                MarkAsCompleted = true,
                                BeSilent = false,
                                Status = $"Sync (ePharmGH Webservice-Abruf für {epArgs.RekoLieferantGuid} ({lieferant.Name})) deaktiviert",
                            };
                        }
                        return null;
                    }
                    else
                    {
                        // Any other args type, null included, is rejected, so this check only
                        // works for runs given PeriodicEPharmJobArgs.
                        throw new ArgumentException("Falsche args für EPharmGH-Job");
                    }
                }
            },
            {
                typeof(RechnungskontrolleMustBeActiveAttribute),
                (thiz, _) =>
                {
                    if (!thiz.Einstellungen.RechnungskontrolleAktiv)
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = true,
                            BeSilent = false,
                            Status = "Rechnungskontrolle deaktiviert",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(NotInNachtmodusAttribute),
                (thiz, _) =>
                {
                    // Night mode comes from the service rather than the loaded settings. This is
                    // the only check whose result sets BeSilent to true.
                    if (thiz.EinstellungenService.IsNachtmodus)
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = true,
                            BeSilent = true,
                            Status = "Nachtmodus",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(WebserviceUrlMustBeValidAttribute),
                (thiz, _) =>
                {
                    // An unset URL is a configuration error rather than a deliberate switch-off,
                    // so MarkAsCompleted stays false.
                    if (string.IsNullOrEmpty(thiz.Einstellungen.WebserviceURL))
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status = "Fehler - Einstellungen WebserviceURL ist nicht gesetzt.",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(IDFMustBeValidAttribute),
                (thiz, _) =>
                {
                    if (string.IsNullOrEmpty(thiz.Einstellungen.WebserviceIDF))
                    {
                        // Same handling as the missing URL: an error result, not a completed skip.
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status = "Fehler - Einstellungen WebserviceIDF ist nicht gesetzt.",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(RequiresGHKennungAttribute),
                (thiz, _) =>
                {
                    // Builds the GHKennung mapping from the archive tree and fails only when it
                    // has no entries at all.
                    var ghToRek = thiz.EinstellungenService.GetGHKennungToRekoLieferant(
                        thiz.EinstellungenService.GetArchiveTreeModel(
                            withConfigNames: false
                        )
                    );
                    if (!ghToRek.Any())
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status = "Fehler - Einstellungen es ist keine einzige GHKennung eingetragen.",
                        };
                    }
                    return null;
                }
            },
            {
                typeof(KnownWawiSystemAttribute),
                (thiz, _) =>
                {
                    // Fails when the configured WawiTyp is not among
                    // WawiSystem.SupportedWawiTypes().
                    var validWawiSystem =
                        WawiSystem
                            .SupportedWawiTypes()
                            .Any(w => w == thiz.Einstellungen.WawiTyp);
                    if (!validWawiSystem)
                    {
                        return new JobResult
                        {
                            ActionResult = false,
                            MarkAsCompleted = false,
                            BeSilent = false,
                            Status =
                                $"Fehler - Einstellungen unbekanntes WaWi-System: {thiz.Einstellungen.WawiTyp}.",
                        };
                    }
                    return null;
                }
            },
        }.ToImmutableDictionary();

        /// <summary>
        /// Wird in der Reihenfolge der Chain evaluiert.
        /// </summary>
        protected struct Precondition
        {
#pragma warning disable 1591
            /// <summary>
            /// The attribute that produced this entry, so callers such as CanExecute can tell which
            /// precondition failed.
            /// </summary>
            public PreconditionAttribute attribute;
            /// <summary>
            /// Never null inside conditionsToCheck, because the constructor drops attributes
            /// without a known check.
            /// </summary>
            public Func<PeriodicJobWithPrecondition, PeriodicJobArgs, JobResult> predicate;
#pragma warning restore 1591
        }

        /// <summary>
        /// Injected!
        /// </summary>
        [Dependency]
        public IEinstellungenService EinstellungenService { protected get; set; }

        /// <summary>
        /// Brauchen wir im Outer-Scope.
        /// </summary>
        protected EinstellungenPoco Einstellungen { get; set; }

        /// <summary>
        /// Checks for the runtime job type, highest Priority first, fixed at construction.
        /// </summary>
        protected readonly ImmutableList<Precondition> conditionsToCheck;

        public PeriodicJobWithPrecondition()
        {
            // GetType() is the concrete derived job, and inherit: true also picks up attributes on
            // its base classes. Example: a job marked IDFMustBeValid (8_000) and NotInNachtmodus
            // (9_000) gets the night-mode check first. Attribute types with no KnownPreconditions
            // entry are dropped without notice. The injected EinstellungenService is not used
            // here, since Unity sets it only after construction.
            conditionsToCheck = GetType()
                .GetCustomAttributes(typeof(PreconditionAttribute), inherit: true)
                .Cast<PreconditionAttribute>()
                .OrderByDescending(attr => attr.Priority)
                .Select(attr => new Precondition
                {
                    attribute = attr,
                    predicate = KnownPreconditions.TryGetValue(attr.GetType(), out var pred) ? pred : null,
                })
                .Where(x => x.predicate != null)
                .ToImmutableList();
        }

        protected override JobResult DoExecute(PeriodicJobArgs args)
        {
            // Reloads settings on each run so the checks and ExecuteUnchecked see the current
            // configuration.
            Einstellungen = EinstellungenService.GetEinstellungen();
            // Once a check returns a result, ?? skips calling the rest. Only the highest-priority
            // failure is reported, and lower checks never run, so they cannot throw.
            var firstFailedCondition = conditionsToCheck
                .Select(x => x.predicate)
                .Aggregate(
                    seed: (JobResult)null,
                    (result, pred) => result ?? pred(this, args)
                );
            if (firstFailedCondition != null)
            {
                // Results not marked completed come from configuration errors and receive an Error
                // carrying their Status text, e.g. "Fehler - Einstellungen WebserviceURL ist nicht
                // gesetzt.". Completed skips such as Nachtmodus get no Error set here.
                if (!firstFailedCondition.MarkAsCompleted)
                {
                    firstFailedCondition.Error = new InvalidOperationException(firstFailedCondition.Status);
                }
                return firstFailedCondition;
            }
            else
            {
                // Reached only when every check returned null, which includes a job with no
                // recognised preconditions.
                return ExecuteUnchecked(args);
            }
        }

        /// <summary>
        /// The job's actual work, run only after all its preconditions pass.
        /// </summary>
        protected abstract JobResult ExecuteUnchecked(PeriodicJobArgs args);
    }
}
