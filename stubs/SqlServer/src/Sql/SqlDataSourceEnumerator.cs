// Stand-in for System.Data.Sql.SqlDataSourceEnumerator (SQL Server stand-in, see ../../README.md):
// instead of asking the network for SQL Server Browsers it lists the one server that the stand-in
// is: ServerName "localhost", InstanceName from the environment variable SQLSERVER_STANDIN_INSTANCE
// or the appSettings key "SqlServerStandIn.Instance" (empty: the default instance).
using System.Configuration;
using System.Data.Common;

namespace System.Data.Sql
{
    public sealed class SqlDataSourceEnumerator : DbDataSourceEnumerator
    {
        public static SqlDataSourceEnumerator Instance { get; } = new SqlDataSourceEnumerator();

        SqlDataSourceEnumerator() { }

        public override DataTable GetDataSources()
        {
            var table = new DataTable("SqlDataSources");
            table.Columns.Add("ServerName", typeof(string));
            table.Columns.Add("InstanceName", typeof(string));
            table.Columns.Add("IsClustered", typeof(string));
            table.Columns.Add("Version", typeof(string));
            string instance = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_INSTANCE");
            if (instance == null)
            {
                try { instance = ConfigurationManager.AppSettings["SqlServerStandIn.Instance"]; }
                catch (ConfigurationErrorsException) { }
            }
            table.Rows.Add("localhost", instance ?? "", "No", "13.0.0.0");
            return table;
        }
    }
}
