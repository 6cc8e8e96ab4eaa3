using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace JALRINIX.Client.Modules
{
    /// <summary>
    /// ExecuteAsync of the grid loading policy (WindowViewModelWithGrid.DataGridLoadingPolicy) in the
    /// form EvidenzReviewViewModel calls it: with ignoreExceptions an error that passes the policy's
    /// fallbacks ends the load quietly instead of reaching the caller.
    /// </summary>
    internal static class DataGridLoadingPolicyExtensions
    {
        public static async Task ExecuteAsync(this IAsyncPolicy policy, Func<CancellationToken, Task> action, CancellationToken cancellationToken, bool ignoreExceptions)
        {
            try
            {
                await policy.ExecuteAsync(action, cancellationToken, true);
            }
            catch (Exception) when (ignoreExceptions)
            {
            }
        }
    }
}
