using JALRINIX.Common;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// /createdb is the old alias of /createtables and runs the same code.
    /// </summary>
    [Command("/createtables", dependencyNeeds: Command.DependencyNeedsEnum.None)]
    [Command("/createdb", dependencyNeeds: Command.DependencyNeedsEnum.None, replacedBy: "/createtables")]
    internal class CreateDBCommand : ICommand
    {

        public bool Execute(string[] args)
        {
            // ggf. erforderliche ConnectionString aus Datei direkt heraussuchen
            ConfigMgmt.FindDBAndSetConnStrFromFile();

            // With no argument, both table sets are created or upgraded.
            if (args.Length < 2)
            {
                DBUpgradeMgmt.CreateAndUpdateTablesForData();
                DBUpgradeMgmt.CreateAndUpdateTablesForUpdate();
            }
            else
            {
                // Only Consts.DB_NAME_HD is recognised; any other argument does nothing and still returns
                // false.
                if (args[1] == Consts.DB_NAME_HD)
                {
                    DBUpgradeMgmt.CreateAndUpdateTablesForData();
                }
            }
            return false;
        }
    }
}
