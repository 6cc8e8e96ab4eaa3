/*
 * Loads the database connection string from the configuration file, then starts SQL Server and
 * lists the databases using the DBCommand base class helper.
 */
using JALRINIX.Common;
using JALRINIX.Common.Model;
using JALRINIX.Common.Model.DAO;
using JALRINIX.Common.Model.Poco;
using JALRINIX.Common.Services;
using JALRINIX.DataService.DAL.DBM;
using Microsoft.Extensions.Logging;

namespace JALRINIX.DataService.Commands
{
    [Command(cmdLine: "/listdbs")]
    internal class ListDBsCommand : DBCommand
    {
        public ListDBsCommand(ILogger logger) : base(logger) { }

        public override bool Execute(string[] args)
        {
            // Must run before the listing so the base class has a connection string to use.
            ConfigMgmt.FindDBAndSetConnStrFromFile();
            StartSQLAndListDBs();
            return false;
        }
    }
}
