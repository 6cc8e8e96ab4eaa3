/*
 * Holds an immutable snapshot of sync settings and results: an optional start time, an enabled
 * flag, the last full sync time per area, a last-run time per archive node, and a flat list of
 * per-sync-type update times and disabled flags. The four Status views split the flat list by each
 * sync type's name prefix and are re-evaluated on every access. Equality compares every field and
 * walks both lists pair by pair in order.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services
{
    public readonly struct SyncState
    {
        public SyncState(DateTime? from, bool? enabled, DateTime? lastFullSyncWawi, DateTime? lastFullSyncObleza,
            DateTime? lastFullSyncTech, DateTime? lastFullSyncEPharmGh, DateTime? lastFullSyncForUser,
            ImmutableList<(ArchiveNodePoco node, DateTime? lastRun)> ePharmGhStatus,
            ImmutableList<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> status)
        {
            From = from;
            IsEnabled = enabled;
            LastFullSyncWawi = lastFullSyncWawi;
            LastFullSyncObleza = lastFullSyncObleza;
            LastFullSyncTech = lastFullSyncTech;
            LastFullSyncEPharmGh = lastFullSyncEPharmGh;
            EPharmGhStatus = ePharmGhStatus;
            LastFullSyncForUser = lastFullSyncForUser;
            Status = status;
        }

        public DateTime? From { get; }
        public bool? IsEnabled { get; }
        public DateTime? LastFullSyncWawi { get; }
        public DateTime? LastFullSyncObleza { get; }
        public DateTime? LastFullSyncTech { get; }
        public DateTime? LastFullSyncEPharmGh { get; }
        public DateTime? LastFullSyncForUser { get; }

        /// <summary>
        /// Nodes are matched by position and compared with EqualsKey.
        /// </summary>
        public ImmutableList<(ArchiveNodePoco node, DateTime? lastRun)> EPharmGhStatus { get; }
        public ImmutableList<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> Status { get; }

        /// <summary>
        /// Keeps entries whose enum member name starts with the prefix, case-sensitively. A sync
        /// type that matches none of the four prefixes appears only in Status.
        /// </summary>
        public System.Collections.Generic.IEnumerable<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> StatusWawi =>
            Status.Where(s => s.syncType.ToString().StartsWith("WaWi_"));

        public System.Collections.Generic.IEnumerable<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> StatusObleza =>
            Status.Where(s => s.syncType.ToString().StartsWith("Obleza_"));

        public System.Collections.Generic.IEnumerable<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> StatusTech =>
            Status.Where(s => s.syncType.ToString().StartsWith("Tech_"));

        public System.Collections.Generic.IEnumerable<(SyncStatePoco.SyncTypeEnum syncType, DateTime? updateTime, bool disabled)> StatusEPharmGh =>
            Status.Where(s => s.syncType.ToString().StartsWith("EPharmGH_"));


        public bool Equals(SyncState other)
        {
            // Counts are checked before Zip because Zip stops at the shorter list, so [A, B] and
            // [A] would otherwise compare equal. Lists holding the same entries in a different
            // order compare unequal.
            return From.Equals(other.From) && IsEnabled == other.IsEnabled && LastFullSyncWawi.Equals(other.LastFullSyncWawi) && LastFullSyncObleza.Equals(other.LastFullSyncObleza) && LastFullSyncTech.Equals(other.LastFullSyncTech) && LastFullSyncEPharmGh.Equals(other.LastFullSyncEPharmGh) && LastFullSyncForUser.Equals(other.LastFullSyncForUser)
                && EPharmGhStatus.Count == other.EPharmGhStatus.Count && EPharmGhStatus.Zip(other.EPharmGhStatus, (first, second) => first.node.EqualsKey(second.node) && Equals(first.lastRun, second.lastRun)).All(a => a)
                && Status.Count == other.Status.Count && Status.Zip(other.Status, (first, second) => first.syncType == second.syncType && Equals(first.updateTime, second.updateTime) && first.disabled == second.disabled).All(a => a);
        }

        public override bool Equals(object obj)
        {
            return obj is SyncState state && Equals(state);
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 397 before XOR-ing in the next field, so field order changes
            // the result. LastFullSyncForUser and both lists are left out, so snapshots that
            // differ only there share a hash.
            return (((((((((From.GetHashCode() * 397) ^ IsEnabled.GetHashCode()) * 397) ^ LastFullSyncWawi.GetHashCode()) * 397) ^ LastFullSyncObleza.GetHashCode()) * 397) ^ LastFullSyncTech.GetHashCode()) * 397) ^ LastFullSyncEPharmGh.GetHashCode();
        }
    }
}
