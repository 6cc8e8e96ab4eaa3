/*
 * Creates OleDb connections, already opened, for the data sources that Supports accepts.
 */
using System.Data.OleDb;

namespace Obleza.DB
{
    public interface IOleDbConnectionFactory
    {
        System.Data.OleDb.OleDbConnection CreateAndOpenOleDbConnection(OblezaDataSource dataSource);
        bool Supports(OblezaDataSource dataSource);
    }
}
