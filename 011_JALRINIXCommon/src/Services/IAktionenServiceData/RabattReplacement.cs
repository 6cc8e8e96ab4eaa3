/*
 * Holds immutable, non-null change sets for planned discounts. RabattUpdate keys the RabattGeplant
 * entries to remove and to add by KonditionStaffelPoco. RabattReplacement keys a tuple of old and
 * new KonditionStaffelPoco and RabattGeplant values by KontraktPositionPoco in one map and by
 * MischgruppePoco in the other.
 */
using System;
using System.Collections.Immutable;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.IAktionenServiceData
{
    public readonly struct RabattUpdate
    {
        /// <summary>
        /// An instance with two non-null empty dictionaries. By contrast, default(RabattUpdate)
        /// skips the constructor and leaves both fields null.
        /// </summary>
        public static readonly RabattUpdate Empty = new RabattUpdate(
            ImmutableDictionary<KonditionStaffelPoco, RabattGeplant>.Empty,
            ImmutableDictionary<KonditionStaffelPoco, RabattGeplant>.Empty);

        public readonly ImmutableDictionary<KonditionStaffelPoco, RabattGeplant> ToRemove;
        public readonly ImmutableDictionary<KonditionStaffelPoco, RabattGeplant> ToAdd;

        public RabattUpdate(
            ImmutableDictionary<KonditionStaffelPoco, RabattGeplant> toRemove,
            ImmutableDictionary<KonditionStaffelPoco, RabattGeplant> toAdd)
        {
            // Null is rejected; an empty dictionary is the way to express "nothing to remove" or
            // "nothing to add".
            ToRemove = toRemove ?? throw new ArgumentNullException(nameof(toRemove));
            ToAdd = toAdd ?? throw new ArgumentNullException(nameof(toAdd));
        }
    }

    public readonly struct RabattReplacement
    {
        /// <summary>
        /// Same pattern as RabattUpdate.Empty: both replacement maps are empty rather than null,
        /// unlike default(RabattReplacement).
        /// </summary>
        public static readonly RabattReplacement Empty = new RabattReplacement(
            ImmutableDictionary<KontraktPositionPoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)>.Empty,
            ImmutableDictionary<MischgruppePoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)>.Empty);
        
        /// <summary>
        /// Each tuple pairs the previous KonditionStaffelPoco and plan with their new counterparts
        /// for one contract position. MgReplacements does the same per Mischgruppe.
        /// </summary>
        public readonly ImmutableDictionary<KontraktPositionPoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)> KpReplacements;
        public readonly ImmutableDictionary<MischgruppePoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)> MgReplacements;

        public RabattReplacement(
            ImmutableDictionary<KontraktPositionPoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)> kpReplacements,
            ImmutableDictionary<MischgruppePoco, (KonditionStaffelPoco OldKs, RabattGeplant OldPlan, KonditionStaffelPoco NewKs, RabattGeplant NewPlan)> mgReplacements)
        {
            KpReplacements = kpReplacements ?? throw new ArgumentNullException(nameof(kpReplacements));
            MgReplacements = mgReplacements ?? throw new ArgumentNullException(nameof(mgReplacements));
        }
    }
}
