/*
 * IDbCommand exposes the settings and execution calls of an OleDbCommand that it holds as a shared
 * disposable. Factories build such commands from command text for a named data source, or for one
 * fixed source that GetDataSource reports.
 */
using QUAVABEX.Disposable;
using System.Data.OleDb;

namespace Obleza.DB
{
    public interface IDbCommand
        : ISharedIDisposable<OleDbCommand>
    {
        System.Data.CommandType CommandType { get; set; }

        int CommandTimeout { get; set; }
        OleDbParameterCollection Parameters { get; }

        OleDbDataReader ExecuteReader();
        OleDbDataReader ExecuteReader(System.Data.CommandBehavior behavior);

        int ExecuteNonQuery();
        object ExecuteScalar();
        void Prepare();
    }
    
    public interface IOleDbCommandFactory
    {
        IDbCommand CreateOleDbCommand(OblezaDataSource dataSource, string command);
        /// <summary>
        /// This overload adds a flag to turn off debug logging for this command.
        /// </summary>
        IDbCommand CreateOleDbCommand(OblezaDataSource dataSource, string command, bool withoutDebugLogging);
    }
    
    public interface IOleDbCommandFactorySingleDS
    {
        IDbCommand CreateOleDbCommand(string command);
        IDbCommand CreateOleDbCommand(string command, bool withoutDebugLogging);

        OblezaDataSource GetDataSource();
    }
}
