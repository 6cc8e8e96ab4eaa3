/*
 * Sets the DB2 session's lock timeout through commands from the injected factory:
 * SetShortLockTimeout limits lock waits to 5 seconds and ResetLockTimeout goes back to the
 * default. Each call logs its method name, then builds, runs and disposes one command.
 */
using System.Data.OleDb;
using Microsoft.Extensions.Logging;


namespace Obleza.DB.DB2
{
    public class DB2Tools
    {
        private readonly IOleDbCommandFactorySingleDS _oleDbCmdFactory;
        private readonly ILogger? _logger;

        public DB2Tools(IOleDbCommandFactorySingleDS oleDbCmdFactory, ILogger? logger = null)
        {
            _oleDbCmdFactory = oleDbCmdFactory;
            _logger = logger;
        }

        public void ResetLockTimeout()
        {
            _logger?.LogInformation(nameof(ResetLockTimeout));
            using var cmd = _oleDbCmdFactory.CreateOleDbCommand("SET CURRENT LOCK TIMEOUT NULL", true);
            cmd.ExecuteNonQuery();
        }

        public void SetShortLockTimeout()
        {
            _logger?.LogInformation(nameof(SetShortLockTimeout));
            using var cmd = _oleDbCmdFactory.CreateOleDbCommand("SET CURRENT LOCK TIMEOUT 5", true);
            cmd.ExecuteNonQuery();
        }
    }
}
