/*
 * A bindable tooltip model that loads its match entries lazily through a delegate supplied by the
 * caller, the first time TooltipEntriesVorhanden is read. That first read starts the delegate on
 * the thread pool and returns false at once. The continuation then stores the result and raises
 * change notifications on the captured synchronization context, so bindings update when loading
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using QUAVABEX.UI;
using JALRINIX.Common.Model.Data;
using Prism.Mvvm;

namespace JALRINIX.Client.Controls
{
    public class MatchInfoTooltipContent : BindableBase
    {
        private List<AlphaPosMatchInformation> _tooltipEntries;
        private bool? _tooltipEntriesVorhanden;

        public Func<List<AlphaPosMatchInformation>> GetTooltipEntries { get; set; }

        public List<AlphaPosMatchInformation> TooltipEntries
        {
            get => _tooltipEntries;
            set => SetProperty(ref _tooltipEntries, value);
        }

        public string HeadlineText { get; set; }

        public string AdditionalInfoText { get; set; }

        /// <summary>
        /// Setting the flag to false up front means the getter never starts a load, so
        /// GetTooltipEntries can stay unset for empty content.
        /// </summary>
        public static MatchInfoTooltipContent GetEmptyContent()
        {
            return new MatchInfoTooltipContent
            {
                TooltipEntriesVorhanden = false,
                TooltipEntries = new List<AlphaPosMatchInformation>(),
            };
        }

        public bool TooltipEntriesVorhanden
        {
            get
            {
                if (!_tooltipEntriesVorhanden.HasValue)
                {
                    // The flag is set before the task starts, so reads during loading return false
                    // without starting another load. If the task faults, the flag stays false and
                    // no retry happens.
                    _tooltipEntriesVorhanden = false;

                    Task
                        .Run(() => { return GetTooltipEntries(); })
                        .ContinueWith(t =>
                            {
                                if (t.IsFaulted)
                                {
                                    BDSUILog.Logger.LogError(t.Exception, "Fehler bei der Ermittlung der Wareneingangsinformationen für Tooltip");
                                }
                                else if (t.Status == TaskStatus.RanToCompletion)
                                {
                                    TooltipEntries = t.Result;
                                    // A null or empty result counts as having no entries.
                                    TooltipEntriesVorhanden = TooltipEntries != null && TooltipEntries.Any();
                                }
                            },
                            TaskScheduler.FromCurrentSynchronizationContext());

                    return false;
                }

                return _tooltipEntriesVorhanden.Value;
            }
            private set => SetProperty(ref _tooltipEntriesVorhanden, value);
        }
    }
}
