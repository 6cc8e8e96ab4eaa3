using System;

namespace JALRINIX.DataService.Modules.ERP.AIT2_AIT
{
    /// <summary>
    /// Calls the ERP system through a fresh client from the factory and disposes the client
    /// afterwards, also when the call throws.
    /// </summary>
    internal static class ClientFactoryExtensions
    {
        public static TResult CreateExecuteDispose<TClient, TResult>(this Func<TClient> clientFactory, Func<TClient, TResult> call)
        {
            var client = clientFactory();
            try
            {
                return call(client);
            }
            finally
            {
                (client as IDisposable)?.Dispose();
            }
        }

        public static void CreateExecuteDispose<TClient>(this Func<TClient> clientFactory, Action<TClient> call)
        {
            var client = clientFactory();
            try
            {
                call(client);
            }
            finally
            {
                (client as IDisposable)?.Dispose();
            }
        }
    }
}
