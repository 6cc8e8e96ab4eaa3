using System;
using System.Data.OleDb;
using Microsoft.Extensions.Logging;
using Obleza.DB;

namespace JALRINIX.Common.Module.DB
{
    /// <summary>
    /// Öffnet die OleDb-Verbindungen der DAOs zur Programm-Datenbank (OblezaDataSource.OblezaDigital)
    /// mit dem Connection-String, den <see cref="Fixwerte"/> hält (SQL Server Native Client über
    /// OLE DB).
    /// </summary>
    public class OblezaDigitalOleDbConnFactory : IOleDbConnectionFactory
    {
        public const string OleDbProvider = "SQLOLEDB";

        private readonly ILogger<OblezaDigitalOleDbConnFactory> _logger;

        public OblezaDigitalOleDbConnFactory(ILogger<OblezaDigitalOleDbConnFactory> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool Supports(OblezaDataSource dataSource)
        {
            return dataSource == OblezaDataSource.OblezaDigital;
        }

        public OleDbConnection CreateAndOpenOleDbConnection(OblezaDataSource dataSource)
        {
            if (!Supports(dataSource))
                throw new NotSupportedException($"Die Datenquelle {dataSource} wird nicht unterstützt. Es wird nur {OblezaDataSource.OblezaDigital} unterstützt.");

            var connStr = Fixwerte.GetConnString(Fixwerte.NORM, false);
            if (connStr == null)
                throw new InvalidOperationException("Es ist keine Datenbank-Verbindung gesetzt (Fixwerte.SetConnStr wurde nicht aufgerufen).");

            var conn = new OleDbConnection("Provider=" + OleDbProvider + ";" + connStr);
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Die Verbindung zur Datenbank konnte nicht geöffnet werden.");
                conn.Dispose();
                throw;
            }
            return conn;
        }
    }
}
