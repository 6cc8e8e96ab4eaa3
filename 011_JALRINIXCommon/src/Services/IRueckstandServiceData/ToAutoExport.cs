/*
 * Pairs two nested immutable lists of AgendaPoco, RueckstaendeCreateOrder and RueckstaendeUpdate.
 * Each is an outer list of inner lists, and both are fixed once the struct is built.
 */
using System;
using System.Collections.Immutable;
using JALRINIX.Common.Model.Poco;

namespace JALRINIX.Common.Services.IRueckstandServiceData
{
    public readonly struct ToAutoExport
    {
        public readonly ImmutableList<ImmutableList<AgendaPoco>> RueckstaendeCreateOrder;
        public readonly ImmutableList<ImmutableList<AgendaPoco>> RueckstaendeUpdate;

        public ToAutoExport
        (
            ImmutableList<ImmutableList<AgendaPoco>> rueckstaendeCreateOrder,
            ImmutableList<ImmutableList<AgendaPoco>> rueckstaendeUpdate
        )
        {
            // A null argument throws ArgumentNullException naming that parameter. The inner lists
            // and their elements are not checked, and default(ToAutoExport) skips this
            // constructor, which leaves both fields null.
            RueckstaendeCreateOrder = rueckstaendeCreateOrder ?? throw new ArgumentNullException(nameof(rueckstaendeCreateOrder));
            RueckstaendeUpdate = rueckstaendeUpdate ?? throw new ArgumentNullException(nameof(rueckstaendeUpdate));
        }
    }
}
