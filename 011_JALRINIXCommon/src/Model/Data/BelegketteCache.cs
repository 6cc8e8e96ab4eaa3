/*
 * Holds six public sets of poco objects. Each set starts empty and uses its element type's
 * KeyEqComparer, so that comparer, not object reference, decides whether an added item counts as a
 * duplicate.
 */
using JALRINIX.Common.Model.Poco;
using System.Collections.Generic;

namespace JALRINIX.Common.Model.Data
{
    public class BelegketteCache
    {
        public HashSet<AlphascheinPoco> AlphascheinIds {  get; set; } = new HashSet<AlphascheinPoco>(AlphascheinPoco.KeyEqComparer);
        public HashSet<TageslieferscheinPoco> TageslieferscheinIds { get; set; } = new HashSet<TageslieferscheinPoco>(TageslieferscheinPoco.KeyEqComparer);
        public HashSet<GutschriftPoco> GutschriftIds { get; set; } = new HashSet<GutschriftPoco>(GutschriftPoco.KeyEqComparer);
        /// <summary>
        /// Holds GutschriftPoco items with the same comparer as GutschriftIds, but as a separate
        /// set.
        /// </summary>
        public HashSet<GutschriftPoco> LastschriftIds { get; set; } = new HashSet<GutschriftPoco>(GutschriftPoco.KeyEqComparer);
        public HashSet<TageslieferscheinPoco> EinzelRechnungIds { get; set; } = new HashSet<TageslieferscheinPoco>(TageslieferscheinPoco.KeyEqComparer);
        public HashSet<RechnungPoco> SammelRechnungIds { get; set; } = new HashSet<RechnungPoco>(RechnungPoco.KeyEqComparer);
    }
}
