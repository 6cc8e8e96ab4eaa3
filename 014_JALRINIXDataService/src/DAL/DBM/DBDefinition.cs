/*
 * Holds the SQL command texts and name of one schema object; the version steps fill these and add
 * them to their command lists.
 */
using JALRINIX.DataService.Modules.Global;

namespace JALRINIX.DataService.DAL.DBM
{
	public class DBDefinition
	{
		#region Public Properties

        public string CommandCreate { get; set; }

        public string CommandAlter { get; set; }

        public string CommandDrop { get; set; }

        public string CommandIndex { get; set; }

        public string CommandUpdate { get; set; }

        public string Name { get; set; }

	    #endregion

	}
}
