using System.Collections.Generic;
using JALRINIX.Common.Model;

namespace JALRINIX.DataService
{
    /// <summary>
    /// The WaWi (ERP) systems the data service has an ERP service for.
    /// </summary>
    public static class WawiSystem
    {
        public static IEnumerable<WawiTyp> SupportedWawiTypes()
        {
            yield return WawiTyp.AIT2;
            yield return WawiTyp.AVS;
        }
    }
}
