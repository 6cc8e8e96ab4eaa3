/*
 * Lists and creates folders on the SQL Server's machine, not the client's, by running server-side
 * procedures over a new connection for each call. Drives come from spBackup_ListDrives, immediate
 * subfolders from xp_dirtree, new folders from xp_create_subdir, and the machine name from
 * SERVERPROPERTY. Every listed entry's Fullpath ends in a backslash, so a drive or folder path can
 * be passed straight back to GetSubFolders.
 */
using EvriTia;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Fwx = JALRINIX.Common.Fixwerte;

namespace JALRINIX.Client.Services.Impl
{
    public class SqlPathAccess : ISqlPathAccess
    {
        public List<DSQLFolder> GetFixedDrives()
        {
            List<DSQLFolder> dSQLFolderList = new List<DSQLFolder>();

            using (SqlConnection sqlConnection = new SqlConnection(Fwx.GetConnString()))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("exec spBackup_ListDrives"))
                {
                    sqlCommand.Connection = sqlConnection;
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            DSQLFolder dSQLFolder = new DSQLFolder();
                            // Example: drive C, Typ T and MBFree 12345 give Name C:, Fullpath C:\
                            // and Description T (12,345 MB frei), with the group separator taken
                            // from the current culture. MBFree must arrive as an int, because
                            // GetValue unboxes it.
                            dSQLFolder.Name = GetValue<string>(sqlDataReader, "drive") + ":";
                            dSQLFolder.Name_Lower = dSQLFolder.Name.ToLower();
                            dSQLFolder.Fullpath = dSQLFolder.Name + "\\";
                            dSQLFolder.Description = GetValue<string>(sqlDataReader, "Typ");
                            dSQLFolder.IsHDD = true;
                            dSQLFolder.Description += $" ({GetValue<int>(sqlDataReader, "MBFree"):0,0} MB frei)";
                            dSQLFolderList.Add(dSQLFolder);
                        }
                    }
                }
            }

            return dSQLFolderList;
        }


        public List<DSQLFolder> GetSubFolders(string sPath)
        {
            List<DSQLFolder> dSQLFolderList = new List<DSQLFolder>();

            using (SqlConnection sqlConnection = new SqlConnection(Fwx.GetConnString()))
            {
                sqlConnection.Open();

                // Depth 1 makes xp_dirtree return only immediate subdirectories.
                using (SqlCommand sqlCommand = new SqlCommand("exec master.dbo.xp_dirtree @Path, @Level"))
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    sqlCommand.Parameters.Add("@Level", SqlDbType.Int).Value = 1;

                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlDataReader.Read())
                        {
                            DSQLFolder dSQLFolder = new DSQLFolder();
                            dSQLFolder.Name = GetValue<string>(sqlDataReader, "subdirectory");
                            dSQLFolder.Name_Lower = dSQLFolder.Name.ToLower();
                            // Assumes sPath ends in a backslash, as Fullpath values do: C:\ plus
                            // Backup gives C:\Backup\.
                            dSQLFolder.Fullpath = sPath + dSQLFolder.Name + "\\";
                            dSQLFolder.IsFolder = true;
                            dSQLFolderList.Add(dSQLFolder);
                        }
                    }
                }
            }

            return dSQLFolderList;
        }

        public string GetSQLHostName()
        {
            using (SqlConnection sqlConnection = new SqlConnection(Fwx.GetConnString()))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("SELECT SERVERPROPERTY('MachineName')"))
                {
                    sqlCommand.Connection = sqlConnection;
                    // Reports the server's own machine name, which may differ from the host named
                    // in the connection string.
                    return sqlCommand.ExecuteScalar().ToString();                    
                }
            }
        }

        /// <summary>
        /// Returns true whenever the command does not throw; a failure the server reports surfaces
        /// as an exception from ExecuteNonQuery.
        /// </summary>
        public bool CreateSubFolder(string sPath)
        {
            using (SqlConnection sqlConnection = new SqlConnection(Fwx.GetConnString()))
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("EXEC sys.xp_create_subdir @Path"))
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.Parameters.Add("@Path", SqlDbType.NVarChar, 255).Value = sPath;
                    sqlCommand.ExecuteNonQuery();
                }
            }

            return true;    // Keine Fehlerdection
        }


        /// <summary>
        /// DBNull becomes default(T), so null for string and 0 for int. Any other value is unboxed,
        /// so T must match the column's runtime type exactly or an InvalidCastException follows.
        /// </summary>
        public static T GetValue<T>(SqlDataReader sqlDataReader, string columnName)
        {
            var value = sqlDataReader[columnName];

            if (value == System.DBNull.Value)
            {
                return default(T);
            }
            return (T)value;
        }

    }
}
