/*
 * Gives system-generated constraint names a predictable form across the whole database. Two
 * entries each loop a cursor over catalog views and call sp_rename once per row. The first renames
 * unnamed default constraints, and the second renames unnamed primary and unique key constraints.
 * Only rows with is_system_named = 1 are touched, so explicitly named constraints keep their
 * names. Each entry closes and deallocates its cursor, which frees the cursor name for the next
 * entry to declare again.
 */
using System.Data.SqlClient;
using Obleza.DB;


namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion102 : DBVersionBase, IDBVersionInit //Anonyme Constraints global umbenennen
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
            // A system-named default on column WertBrutto of dbo.Rechnung becomes
            // DF_dbo_Rechnung_WertBrutto. The old name is passed with its schema so sp_rename can
            // find it. Each FETCH loads one name pair, and the loop ends when @@FETCH_STATUS
            // becomes non-zero after the last row. Two defaults can never collide, since a column
            // has at most one default constraint.
            lstCreates.Add(new DBDefinition
            {
                Name = "RenameAllDefaultConstraints",
                CommandAlter = @"
          DECLARE @oldName VARCHAR(128);
          DECLARE @newName VARCHAR(128);
           
          -- declare cursor
          DECLARE cursor_rename_constraints CURSOR FOR
          	 SELECT Schema_name(d.Schema_id)+'.' 
              + '' + d.Name + '' as oldName,
          	'DF_' +Schema_Name(d.schema_id)
              +'_'+t.name
              +'_'+c.name+'' as newName
          FROM sys.default_constraints d
          INNER JOIN sys.columns c ON
              d.parent_object_id = c.object_id
              AND d.parent_column_id = c.column_id
          	AND d.is_system_named = 1
          INNER JOIN sys.tables t ON
              t.object_id = c.object_id
          -- open cursor
          OPEN cursor_rename_constraints;
           
          -- loop through a cursor
          FETCH NEXT FROM cursor_rename_constraints INTO @oldName, @newName;
          WHILE @@FETCH_STATUS = 0
              BEGIN
          	  exec sp_rename @oldName, @newName
              FETCH NEXT FROM cursor_rename_constraints INTO @oldName, @newName;
              END;
           
          -- close and deallocate cursor
          CLOSE cursor_rename_constraints;
          DEALLOCATE cursor_rename_constraints;
      "
            });

            // Key constraints become <type>_<schema>_<table>, for example PK_dbo_Rechnung, with a
            // running number appended for further constraints of the same type on a table; the
            // type is collated explicitly so it can be joined to the catalog names.
            lstCreates.Add(new DBDefinition
            {
                Name = "RenameAllKeyConstraints",
                CommandAlter = @"
          DECLARE @oldName VARCHAR(128);
          DECLARE @newName VARCHAR(128);
           
          -- declare cursor
          DECLARE cursor_rename_constraints CURSOR FOR
          SELECT Schema_name(d.Schema_id)+'.' 
              + '' + d.Name,
          	d.type COLLATE Latin1_General_CI_AS 
          	+'_' +Schema_Name(d.schema_id)
              +'_'+ t.name 
              + CASE WHEN ROW_NUMBER() OVER (PARTITION BY d.parent_object_id, d.type ORDER BY d.object_id) > 1
                THEN '_' + CAST(ROW_NUMBER() OVER (PARTITION BY d.parent_object_id, d.type ORDER BY d.object_id) AS VARCHAR(10))
                ELSE '' END
          FROM sys.key_constraints d
          INNER JOIN sys.tables t ON
              t.object_id  = d.parent_object_id
          	AND d.is_system_named = 1
          
          -- open cursor
          OPEN cursor_rename_constraints;
           
          -- loop through a cursor
          FETCH NEXT FROM cursor_rename_constraints INTO @oldName, @newName;
          WHILE @@FETCH_STATUS = 0
              BEGIN
          	  exec sp_rename @oldName, @newName
              FETCH NEXT FROM cursor_rename_constraints INTO @oldName, @newName;
              END;
           
          -- close and deallocate cursor
          CLOSE cursor_rename_constraints;
          DEALLOCATE cursor_rename_constraints;
      "
            });


            PostUpgradeUpdateDBVersion();
        }
    }
}
