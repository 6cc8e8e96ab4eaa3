/*
 * Signals that an ERP query could not be answered and carries a SyncActionSupportEnum reason
 * saying why. Each public constructor rejects Supported with an ArgumentException, because zero is
 * not a failure. The protected constructor and GetObjectData read and write Reason under the key
 * "Reason", so the value survives a serialization round trip.
 */
using JALRINIX.Contracts.SyncService.Data;
using System;

namespace JALRINIX.Contracts.SyncService.Exceptions
{
    [Serializable]
    public class ErpSystemQueryException : Exception
    {
        public SyncActionSupportEnum Reason { get; }

        public ErpSystemQueryException(SyncActionSupportEnum reason)
        {
            // Only exact zero is refused; any other value, including the 0x80 fallbacks, is
            // accepted as a reason.
            if (reason == SyncActionSupportEnum.Supported)
                throw new ArgumentException("Support ist kein Fehlerfall.", nameof(reason));

            Reason = reason;
        }

        public ErpSystemQueryException(SyncActionSupportEnum reason, string message) : base(message)
        {
            if (reason == SyncActionSupportEnum.Supported)
                throw new ArgumentException("Support ist kein Fehlerfall.", nameof(reason));

            Reason = reason;
        }

        public ErpSystemQueryException(SyncActionSupportEnum reason, string message, Exception innerException) : base(message, innerException)
        {
            if (reason == SyncActionSupportEnum.Supported)
                throw new ArgumentException("Support ist kein Fehlerfall.", nameof(reason));

            Reason = reason;
        }

        protected ErpSystemQueryException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // Reads the key that GetObjectData writes; this path does not repeat the Supported
            // check.
            Reason = (SyncActionSupportEnum)info.GetValue(nameof(Reason), typeof(SyncActionSupportEnum));
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base data is written first, so Message and the inner exception are kept alongside
            // Reason.
            base.GetObjectData(info, context);
            info.AddValue(nameof(Reason), Reason, typeof(SyncActionSupportEnum));
        }
    }
}
