/*
 * Argument objects handed to periodic jobs, forming an inheritance chain. The base carries a force
 * flag and a temp-folder flag, and the EPharm variant adds a supplier GUID, a start date and a
 * lock flag. The trace variant adds either a single document's type and number or a date range,
 * each together with a supplier branch.
 */
using System;
using JALRINIX.DataService.Modules.EpharmGh;
// ReSharper disable UnusedMemberInSuper.Global
#pragma warning disable 1591

namespace JALRINIX.DataService.Jobs
{
    public class PeriodicJobArgs
    {
        public PeriodicJobArgs(bool force)
        {
            Force = force;
        }
        public bool Force { get; set; }

        public bool StoreUpdateInTempFolder { get; set; }
    }

    public class PeriodicEPharmJobArgs : PeriodicJobArgs
    {
        /// <summary>
        /// This constructor leaves RekoLieferantGuid at its default value.
        /// </summary>
        public PeriodicEPharmJobArgs(bool force) : base(force)
        {
        }

        public PeriodicEPharmJobArgs(bool force, Guid rekoLieferantGuid) : base(force)
        {
            RekoLieferantGuid = rekoLieferantGuid;
        }

        public Guid RekoLieferantGuid { get; set; }
        public DateTime? StartDate { get; set; }
        public bool WithoutDbLock { get; set; }
    }

    public class PeriodicEPharmJobTraceArgs : PeriodicEPharmJobArgs
    {
        public PeriodicEPharmJobTraceArgs(bool force) : base(force)
        {
        }

        /// <summary>
        /// Constructor for tracing one document; TraceListVon and TraceListBis stay null.
        /// </summary>
        public PeriodicEPharmJobTraceArgs(bool force, Guid rekoLieferantGuid, enumDocType traceDocType, string traceDocNo, string traceSupplierBranch) : base(force, rekoLieferantGuid)
        {
            TraceDocType = traceDocType;
            TraceDocNo = traceDocNo;
            TraceSupplierBranch = traceSupplierBranch;
        }

        /// <summary>
        /// Constructor for tracing a date range; TraceDocNo stays null and TraceDocType keeps its
        /// default value.
        /// </summary>
        public PeriodicEPharmJobTraceArgs(bool force, Guid rekoLieferantGuid, DateTime traceListVon, DateTime traceListBis, string traceSupplierBranch) : base(force, rekoLieferantGuid)
        {
            TraceListVon = traceListVon;
            TraceListBis = traceListBis;
            TraceSupplierBranch = traceSupplierBranch;
        }

        public string TraceSupplierBranch { get; set; }
        public enumDocType TraceDocType { get; set; }
        public string TraceDocNo { get; set; }

        public DateTime? TraceListVon { get; set; }
        public DateTime? TraceListBis { get; set; }
    }
}
