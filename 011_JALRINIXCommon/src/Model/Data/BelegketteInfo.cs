/*
 * Carries the state of one document-chain lookup: the selected documents of each kind, an optional
 * tab to switch to and search text. The derived class adds pending result tasks per document kind,
 * a task for overall completion and a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Model.Data
{
    public class BelegBaseInfo
    {
        public AlphascheinPoco Alphaschein { get; set; }
        public TageslieferscheinPoco Tageslieferschein { get; set; }
        public GutschriftPoco Gutschrift { get; set; }
        public IRechnungPoco Rechnung { get; set; }
        public EvidenzPoco Evidenz { get; set; }
        public int? ChangeToTab { get; set; }
        public string SearchText { get; set; }
    }

    /// <summary>
    /// Every result is a Task that the consumer awaits, and AllFinished covers all of them.
    /// </summary>
    public class BelegketteInfo : BelegBaseInfo
    {
        public Task<ICollection<AlphascheinPoco>> AlphascheinResult { get; set; }
        public Task<ICollection<TageslieferscheinPoco>> TageslieferscheinResult { get; set; }
        public Task<ICollection<GutschriftPoco>> GutschriftResult { get; set; }
        /// <summary>
        /// Lastschrift results share the Gutschrift type, and EinzelRechnung results use the
        /// Tageslieferschein type.
        /// </summary>
        public Task<ICollection<GutschriftPoco>> LastschriftResult { get; set; }
        public Task<ICollection<TageslieferscheinPoco>> EinzelRechnungResult { get; set; }
        public Task<ICollection<RechnungPoco>> SammelRechnungResult { get; set; }
        public Task<ICollection<EvidenzPoco>> EvidenzResult { get; set; }
        public Task AllFinished { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}
