
/*
 * Registers one stored procedure with create and drop scripts, adding it to lstProcs rather than
 * lstUpgrade; the other Init methods are empty.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion125 : DBVersionBase, IDBVersionInit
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
            // Returns Id and MatchEntryCount for positions of Typ 1 Alphaschein heads that have no
            // FreigegebenAm date and no AlphascheinMatch row; a Typ 1 head with no positions
            // yields a row with a NULL Id, since the left join leaves the ap columns NULL and the
            // count is 0.
            lstProcs.Add(new DBDefinition
            {
                Name = "spGetUmatchedAlphaPos",
                CommandCreate = @"
CREATE PROCEDURE dbo.spGetUnmatchedAlphaPos
AS 
begin
	select *
	from (
	  select ap.Id, (select count(*) from AlphascheinMatch am where am.AlphascheinPosition_Id = ap.Id) as MatchEntryCount
	  from
	    Alphaschein a
	    left join AlphascheinPosition ap on a.id = ap.Kopf_Id
	  WHERE
	    a.Typ = 1 AND 
	    ap.FreigegebenAm is NULL 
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
