using System;
using System.Collections.Generic;

namespace QUAVABEX.Logging
{
    /// <summary>
    /// Liefert zusätzliche Detailzeilen für bestimmte Exception-Typen, die beim Protokollieren an den
    /// Exception-Text angehängt werden.
    /// </summary>
    public interface IExceptionDetailProvider
    {
        /// <summary>
        /// Gibt an, ob dieser Provider Details zu der Exception liefern kann.
        /// </summary>
        bool CanProvideDetail(Exception ex);

        /// <summary>
        /// Liefert die Detailzeilen zu der Exception.
        /// </summary>
        IEnumerable<string> GetDetailsFor(Exception ex);
    }
}
