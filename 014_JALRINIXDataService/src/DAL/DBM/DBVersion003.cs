/*
 * Upgrade step to version 3 for the data database: it creates the Einstellungen table with two
 * name columns, then writes 3 into DBVersion. DBUpgradeMgmt finds it by its class name, which
 * yields FromVersion "2" and ToVersion "3".
 */
using System.Data.SqlClient;

namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Zusätzliche Spalten "VertriebswegExtra1Name" und "VertriebswegExtra2Name" in Tabelle "Einstellungen"
    /// </summary>
	public class DBVersion003 : DBVersionBase, IDBVersionInit
	{
		#region IDBVersionInit Member

		/// <summary>
		/// The upgrade path calls these too, but this step adds nothing through them; all its
		/// commands come from InitUpgrade.
		/// </summary>
		public void InitTriggers()
		{

		}
		public void InitViews()
		{
		}
		public void InitTables()
		{
		}
		public void InitProcs()
		{
		}
		#endregion

		#region UpgradeTables

        public void InitUpgrade()
		{
		    DBDefinition myDBDef = null;

            myDBDef = new DBDefinition();
            myDBDef.Name = "Einstellungen";
            myDBDef.CommandCreate = "";
            myDBDef.CommandCreate += "CREATE TABLE Einstellungen\r\n";
            myDBDef.CommandCreate += "(\r\n";
            myDBDef.CommandCreate += "    Id Int,\r\n";
            myDBDef.CommandCreate += "    VertriebswegExtra1Name NVarChar(50),\r\n";
            myDBDef.CommandCreate += "    VertriebswegExtra2Name NVarChar(50),\r\n";
            myDBDef.CommandCreate += "    Primary Key (Id)\r\n";
            myDBDef.CommandCreate += ")\r\n";
            lstUpgrade.Add(myDBDef);

            // DB-Versionsnummer immer ganz am Ende hochzaehlen
            myDBDef = new DBDefinition();
            myDBDef.Name = "DBVersion";
            myDBDef.CommandCreate = "";
            // The number must match the ToVersion derived from the class name, because
            // CheckDBAndUpgrade compares the reread text with it.
            myDBDef.CommandCreate += "UPDATE DBVersion SET Versionsnummer = 3\r\n";
            lstPostUpgrade.Add(myDBDef);
		}

		#endregion
	}
}
