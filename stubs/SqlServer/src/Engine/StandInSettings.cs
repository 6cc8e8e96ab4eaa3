// Stand-in for MS SQL Server (see ../../README.md): where the catalogs live.
// The data folder comes from the environment variable SQLSERVER_STANDIN_DATA, else from the
// appSettings key "SqlServerStandIn.DataFolder" of the program's .config, else it is the folder
// "SqlServerStandIn" beside the program (AppDomain base directory). Each catalog (Initial Catalog /
// Database of the connection string, "master" when none is given) is one SQLite file
// <data folder>/<catalog>.mdf (a SQLite file under the name of SQL Server's data file), shared by
// every process that points at the same folder.
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
    public static class StandInSettings
    {
        public const string EnvironmentVariable = "SQLSERVER_STANDIN_DATA";
        public const string AppSettingsKey = "SqlServerStandIn.DataFolder";

        static string _dataFolder;

        /// <summary>Set by a program or test to override the environment and the .config.</summary>
        public static string DataFolder
        {
            get
            {
                string folder = _dataFolder
                    ?? Environment.GetEnvironmentVariable(EnvironmentVariable)
                    ?? ReadAppSetting()
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn");
                Directory.CreateDirectory(folder);
                return folder;
            }
            set { _dataFolder = value; }
        }

        static string ReadAppSetting()
        {
            try
            {
                string value = ConfigurationManager.AppSettings[AppSettingsKey];
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (ConfigurationErrorsException)
            {
                return null;
            }
        }

        /// <summary>The SQLite file of a catalog.</summary>
        public static string CatalogFile(string catalog)
        {
            if (string.IsNullOrWhiteSpace(catalog)) catalog = "master";
            char[] invalid = Path.GetInvalidFileNameChars();
            string name = new string(catalog.Trim().Trim('[', ']').Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            return Path.Combine(DataFolder, name + ".mdf");
        }

        public static bool CatalogExists(string catalog) => File.Exists(CatalogFile(catalog)) && !File.Exists(CatalogFile(catalog) + ".detached");
    }
}
