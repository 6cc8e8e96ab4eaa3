// Stand-in for System.Data.SqlClient.SqlConnectionStringBuilder (SQL Server stand-in, see
// ../../README.md): the keys the code sets and reads, in SqlClient's spelling.
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlClient
{
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder() { }
        public SqlConnectionStringBuilder(string connectionString) { ConnectionString = connectionString ?? ""; }

        string Get(params string[] keys)
        {
            foreach (string k in keys) if (TryGetValue(k, out object v) && v != null) return Convert.ToString(v, CultureInfo.InvariantCulture);
            return "";
        }

        void Put(string key, object value, params string[] aliases)
        {
            foreach (string a in aliases) Remove(a);
            this[key] = value;
        }

        public string DataSource { get => Get("Data Source", "Server", "Address", "Addr", "Network Address"); set => Put("Data Source", value, "Server", "Address", "Addr", "Network Address"); }
        public string InitialCatalog { get => Get("Initial Catalog", "Database"); set => Put("Initial Catalog", value, "Database"); }
        public string UserID { get => Get("User ID", "UID", "User"); set => Put("User ID", value, "UID", "User"); }
        public string Password { get => Get("Password", "PWD"); set => Put("Password", value, "PWD"); }
        public bool IntegratedSecurity
        {
            get { string v = Get("Integrated Security", "Trusted_Connection"); return v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("sspi", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase); }
            set => Put("Integrated Security", value, "Trusted_Connection");
        }
        public int ConnectTimeout
        {
            get { string v = Get("Connect Timeout", "Connection Timeout", "Timeout"); return v.Length == 0 ? 15 : int.Parse(v, CultureInfo.InvariantCulture); }
            set => Put("Connect Timeout", value, "Connection Timeout", "Timeout");
        }
        public bool PersistSecurityInfo { get => Get("Persist Security Info").Equals("true", StringComparison.OrdinalIgnoreCase); set => Put("Persist Security Info", value); }
        public string ApplicationName { get => Get("Application Name"); set => Put("Application Name", value); }
        public bool Pooling { get => !Get("Pooling").Equals("false", StringComparison.OrdinalIgnoreCase); set => Put("Pooling", value); }
        public bool MultipleActiveResultSets { get => Get("MultipleActiveResultSets").Equals("true", StringComparison.OrdinalIgnoreCase); set => Put("MultipleActiveResultSets", value); }
    }
}
