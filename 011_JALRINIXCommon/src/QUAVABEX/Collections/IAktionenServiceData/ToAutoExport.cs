/*
 * Holds a nested immutable list of AgendaPoco records, grouped into inner lists, as a read-only
 * value.
 */
using QUAVABEX.Collections;
using QUAVABEX.Collections.IAktionenServiceData;
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.Poco;
using D = JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Services;
using JALRINIX.Common.Services.Impl;
using JALRINIX.Contracts.ERP.Data;
using JALRINIX.Contracts.SyncService;
using JALRINIX.Services;
using System;
using System.Collections.Immutable;
using System.Resources;
using System.Runtime.CompilerServices;

namespace QUAVABEX.Collections.IAktionenServiceData
{
    public readonly struct ToAutoExport
    {
        public readonly ImmutableList<ImmutableList<AgendaPoco>> AktionenCreateOrder;

        public ToAutoExport(ImmutableList<ImmutableList<AgendaPoco>> aktionenCreateOrder)
        {
            // The constructor rejects null, but default(ToAutoExport) bypasses it and leaves the
            // field null.
            AktionenCreateOrder = aktionenCreateOrder ?? throw new ArgumentNullException(nameof(aktionenCreateOrder));
        }
    }

}
