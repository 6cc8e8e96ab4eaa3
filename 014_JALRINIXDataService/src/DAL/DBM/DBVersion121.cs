/*
 * Creates the Favoriten table, which stores a search term, a quick filter and a sort order for
 * each of three lists (Sammelrabatte, Auftragsrabatte and Abrufer), plus a name and a mandatory
 * bit flag. Filter and sort values are mandatory integers, while search terms are optional text of
 * up to 1000 characters. It is added as one upgrade step before the version update.
 */
using JALRINIX.Common;

namespace JALRINIX.DataService.DAL.DBM
{
  public class DBVersion121 : DBVersionBase, IDBVersionInit
  {
    public DBVersion121() { }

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
      lstUpgrade.Add(new DBDefinition() { Name = "Favoriten",
        CommandAlter = @"
     CREATE TABLE [Favoriten] ([Id] Int IDENTITY NOT NULL,
       [Bezeichnung] NVarChar(500),
       [SuchbegriffSammelrabatte] NVarChar(1000),
       [SchnellfilterSammelrabatte] Int NOT NULL,
       [SortierungSammelrabatte] Int NOT NULL,
       [SuchbegriffAuftragsrabatte] NVarChar(1000),
       [SchnellfilterAuftragsrabatte] Int NOT NULL,
       [SortierungAuftragsrabatte] Int NOT NULL,
       [SuchbegriffAbrufer] NVarChar(1000),
       [SchnellfilterAbrufer] Int NOT NULL,
       [SortierungAbrufer] Int NOT NULL,
       [IstSanodatFavorit] Bit NOT NULL,
       CONSTRAINT PK_Favoriten Primary Key ([Id])
     );" });
      PostUpgradeUpdateDBVersion();
    }

  }
}
