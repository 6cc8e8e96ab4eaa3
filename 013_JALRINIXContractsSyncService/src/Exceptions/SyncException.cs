/*
 * Reports sync failures as pairs of an entity and a message, collected into an array at
 * construction. Serialization stores Errors as two parallel arrays, one of entities and one of
 * messages. GetObjectData and the protected constructor must therefore use the same keys and keep
 * both arrays in the same order.
 */
using JALRINIX.Contracts.SyncService.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRINIX.Contracts.SyncService.Exceptions
{

    [Serializable]
    public class SyncException : Exception
    {
        public Tuple<SynchronizedEntityEnum, string>[] Errors { get; }

        public SyncException(IEnumerable<Tuple<SynchronizedEntityEnum, string>> errors)
        {
            // ToArray copies the sequence once, so later changes to the source do not reach
            // Errors; a null argument throws.
            Errors = errors.ToArray();
        }

        protected SyncException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            var errors_enum = (SynchronizedEntityEnum[])info.GetValue("Errors_enum", typeof(SynchronizedEntityEnum[]));
            var errors_str = (string[])info.GetValue("Errors_str", typeof(string[]));
            // Zip rebuilds the pairs by index and stops at the shorter array.
            Errors = errors_enum.Zip(errors_str, (e, s) => new Tuple<SynchronizedEntityEnum, string>(e, s)).ToArray();
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            var errors_enum = Errors.Select(e => e.Item1).ToArray();
            info.AddValue("Errors_enum", errors_enum);

            var errors_str = Errors.Select(e => e.Item2).ToArray();
            info.AddValue("Errors_str", errors_str);
        }
    }
}
