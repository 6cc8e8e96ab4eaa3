
/*
 * Registers another definition of the spGetUnmatchedAlphaPos procedure in lstProcs, with an
 * existence-checked drop script; the other Init methods are empty.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion134 : DBVersionBase, IDBVersionInit
    {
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

        public void InitUpgrade()
        {
            // With no FreigegebenAm filter, positions are returned whether released or not, and
            // FreigegebenAm is returned next to Id and MatchEntryCount; only positions of Typ 1
            // heads with zero AlphascheinMatch rows remain after the outer filter.
            lstProcs.Add(new DBDefinition
            {
                Name = "spGetUmatchedAlphaPos",
                CommandCreate = @"
CREATE PROCEDURE dbo.spGetUnmatchedAlphaPos
AS 
begin
	select *
	from (
	  select ap.Id, ap.FreigegebenAm, (select count(*) from AlphascheinMatch am where am.AlphascheinPosition_Id = ap.Id) as MatchEntryCount
	  from
	    Alphaschein a
	    left join AlphascheinPosition ap on a.id = ap.Kopf_Id
	  WHERE
	    a.Typ = 1
	) t
	where MatchEntryCount = 0	
END ",
                CommandDrop = @"
IF EXISTS(SELECT * FROM sys.procedures where name = 'spGetUnmatchedAlphaPos')
DROP PROCEDURE spGetUnmatchedAlphaPos
",
            });
            PostUpgradeUpdateDBVersion();
        }
    }
}
