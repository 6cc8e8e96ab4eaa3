/*
 * Caches a discount scale and planned discount for each contract position and each mixing group in
 * two separate models, and turns the changes recorded in those models into a RabattReplacement.
 * Callers read and write entries through the Get and Update overloads, which pick the
 * contract-position or mixing-group model by key type. CalculateRabattReplacement then asks each
 * model for its update and pairs each removed entry with the added entry under the same key.
 */
using QUAVABEX.Collections;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Contracts.SyncService;
using System;
using System.Collections.Immutable;
using System.Linq;
using JALRINIX.Common.Services.IAktionenServiceData;

namespace JALRINIX.Common.Services.Impl
{
    public partial class AktionenService : IAktionenService
    {
        /// <summary>
        /// Temporary model used for caching disocunt values for Kps and MGs.
        /// </summary>
        private partial class TempModel
        {
            public RabattReplacement CalculateRabattReplacement()
            {
                // A replacement needs previous values, so an initial model is rejected before
                // either model is asked for its update.
                if (_isInitialModel)
                {
                    throw new NotSupportedException("Since in an initial model there are no values which are replace we cannot create a RabattReplacement.");
                }

                var kpUpdate = _kpModel.CalculateUpdate();
                var mgUpdate = _mgModel.CalculateUpdate();

                // Sanity check
                if (kpUpdate.ValuesRemovedFromModel.Count != kpUpdate.ValuesAddedToModel.Count)
                {
                    throw new InvalidOperationException("The number of removed and added values for KPs does not match, which means the method was called in an inconsistent state.");
                }
                if (mgUpdate.ValuesRemovedFromModel.Count != mgUpdate.ValuesAddedToModel.Count)
                {
                    throw new InvalidOperationException("The number of removed and added values for MGs does not match, which means the method was called in an inconsistent state.");
                }

                try
                {
                    // Each result value is (removed scale, removed discount, added scale, added
                    // discount) for one key. If one entry is removed under key A and one is added
                    // under key B, the counts are 1 and 1, but looking up A among the added values
                    // throws.
                    var result = new RabattReplacement(
                        kpUpdate.ValuesRemovedFromModel.Select((toRemove) => (toRemove, kpUpdate.ValuesAddedToModel[toRemove.Key]))
                            .ToImmutableDictionary(
                                (x) => x.Item1.Key,
                                (x) => (x.Item1.Value.Item1, x.Item1.Value.Item2, x.Item2.Item1, x.Item2.Item2)),
                        mgUpdate.ValuesRemovedFromModel.Select((toRemove) => (toRemove, mgUpdate.ValuesAddedToModel[toRemove.Key]))
                            .ToImmutableDictionary(
                                (x) => x.Item1.Key,
                                (x) => (x.Item1.Value.Item1, x.Item1.Value.Item2, x.Item2.Item1, x.Item2.Item2)));

                    return result;
                }
                catch (System.Collections.Generic.KeyNotFoundException e)
                {
                    throw new InvalidOperationException("Although the number of removed and added values was equal it was not the case that each key was present in removed and added dictionaries.", e);
                }
            }

            public (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant) Get(MischgruppePoco key)
            {
                return _mgModel[key];
            }

            public (KonditionStaffelPoco Staffel, RabattGeplant rabattGeplant) Get(KontraktPositionPoco key)

            {
                return _kpModel[key];
            }

            /// <summary>
            /// Stores the scale and discount together as one tuple, so the two values for a key are
            /// always set in the same call.
            /// </summary>
            public void Update(MischgruppePoco key, KonditionStaffelPoco staffel, RabattGeplant rabatt)
            {
                _mgModel[key] = (staffel, rabatt);
            }

            public void Update(KontraktPositionPoco key, KonditionStaffelPoco staffel, RabattGeplant rabatt)
            {
                _kpModel[key] = (staffel, rabatt);
            }
        }
    }
}
