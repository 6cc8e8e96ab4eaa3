/*
 * Names the OleDb data sources and the two connection-keeping policies, and defines contracts for
 * getting, releasing and closing connections and for beginning, committing or rolling back
 * transactions for each data source. Single-source variants drop the data source parameter and
 * serve one fixed source.
 */
using System;
using System.Data.OleDb;

namespace Obleza.DB
{
    public enum OblezaDataSource
    {
        DB2
        , MSSQL
        , MSSQL_AkkaDB
        , ORACLE_AIT
        , MSSQL_HD
        , OblezaDigital
    }

    public enum ConnectionManagementEnum
    {
        KeepOpened
        , CloseImmediately
    }

    /// <summary>
    /// Manage connections to different OleDb data sources
    /// </summary>
    public interface IConnectionManager
        : IDisposable
    {
        /// <summary>
        /// Holds one of the two ConnectionManagementEnum values, KeepOpened or CloseImmediately.
        /// </summary>
        ConnectionManagementEnum ConnectionManagement { get; set; }

        IDbConnection GetCurrentConnection(OblezaDataSource dataSource, bool reopen);
        IDbConnection GetOrCreateConnection(OblezaDataSource dataSource);
        IDbConnection GetUnmanagedConnection(OblezaDataSource dataSource);
        /// <summary>
        /// Takes both the data source and the connection being handed back.
        /// </summary>
        void Release(OblezaDataSource dataSource, IDbConnection connection);

        void CloseAllIdleConnections();
    }

    public interface IConnectionManagerSingleDS
    {
        IDbConnection GetCurrentConnection(bool reopen);
        IDbConnection GetOrCreateConnection();
    }
    
    public interface ITransactionManager
        : IDisposable
    {
        IConnectionManager GetConnectionManager();


        OleDbTransaction GetCurrentTransaction(OblezaDataSource dataSource);

        /// <summary>
        /// The isolation level must be given here, whereas the single-source BeginTransaction
        /// defaults it.
        /// </summary>
        void BeginTransaction(OblezaDataSource dataSource, System.Data.IsolationLevel isolationLevel);
        void CommitTransaction(OblezaDataSource dataSource);
        void RollbackTransaction(OblezaDataSource dataSource);

    }

    public interface ITransactionManagerSingleDS
    {
        IConnectionManager GetGenerallConnectionManager();
        /// <summary>
        /// Returns the concrete ConnectionManagerSingleDS type, not the IConnectionManagerSingleDS
        /// interface.
        /// </summary>
        ConnectionManagerSingleDS GetConnectionManagerSameDS();

        OleDbTransaction GetCurrentTransaction();
        /// <summary>
        /// Uses RepeatableRead when no isolation level is passed.
        /// </summary>
        void BeginTransaction(System.Data.IsolationLevel iso = System.Data.IsolationLevel.RepeatableRead);
        void CommitTransaction();
        void RollbackTransaction();
    }
}
