/*
 * Hands ownership of an OleDbConnection to a RefCountedIDisposable: Duplicate calls the holder's
 * Duplicate and returns this same instance rather than a new wrapper, while Dispose, RawObject and
 * IsStillValid pass straight through to that one holder.
 */
using QUAVABEX.Disposable;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.OleDb;

namespace Obleza.DB
{

#nullable enable


    public class UnmanagedDbConnection : IDbConnection, ISharedIDisposable<OleDbConnection>, IDisposable
    {
        private readonly RefCountedIDisposable<OleDbConnection> _innerConnection;

        public UnmanagedDbConnection(OleDbConnection connection, ILogger logger)
        {
            _innerConnection = new RefCountedIDisposable<OleDbConnection>(connection, logger);
        }

        public OleDbConnection RawObject => _innerConnection.RawObject;

        public void Dispose()
        {
            _innerConnection.Dispose();
        }

        public ISharedIDisposable<OleDbConnection> Duplicate()
        {
            _innerConnection.Duplicate();
            return this;
        }

        public bool IsStillValid()
        {
            return _innerConnection.IsStillValid();
        }
    }
}
