/*
 * Expands an AggregateException into text lines for log output: the ToString() text of each inner
 * exception, framed by a start marker line and an end marker line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUAVABEX.Logging
{
    /// <summary>
    ///     An <see cref="IExceptionDetailProvider" /> that handles
    ///     <see cref="AggregateException" />s.
    /// </summary>
    public class AggregateExceptionDetailProvider : IExceptionDetailProvider
    {
        /// <inheritdoc />
        public bool CanProvideDetail(Exception ex)
        {
            return ex is AggregateException;
        }

        /// <inheritdoc />
        public IEnumerable<string> GetDetailsFor(Exception ex)
        {
            // The cast assumes ex is an AggregateException, which is the case CanProvideDetail
            // accepts.
            var exception = ex as AggregateException;
            var detailList = new List<string>(exception.InnerExceptions?.Count + 2 ?? 0);

            if (exception.InnerExceptions != null)
            {
                detailList.Add("---Inner Exceptions Start---");
                // Null inner exceptions are skipped. With three inner exceptions, one of them
                // null, the list holds four lines, not the five reserved.
                detailList.AddRange(exception.InnerExceptions.Where(x => x != null).Select(x => x.ToString()));
                detailList.Add("---Inner Exceptions End-----");
            }

            return detailList;
        }
    }
}
