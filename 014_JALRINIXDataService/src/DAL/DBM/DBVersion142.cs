
/*
 * Adds purchase figures in a with-Ueberweiser and a without-Ueberweiser variant to Kontrakt,
 * KontraktPosition and Kondition. Kontrakt gets only value columns, while KontraktPosition and
 * Kondition each get a quantity (Int) and a value (Decimal(15, 2)) column per variant, ten upgrade
 * steps in total. Every column is NOT NULL with a named DEFAULT (0) constraint. The Ueberweiser
 * steps are queued first, then the OhneUeberweiser steps, each in the order Kontrakt,
 * KontraktPosition, Kondition.
 */
namespace JALRINIX.DataService.DAL.DBM
{
    public class DBVersion142 : DBVersionBase, IDBVersionInit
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
            // Decimal(15, 2) holds values up to 9,999,999,999,999.99, that is 13 integer and 2
            // decimal digits; existing Kontrakt rows start at 0.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kontrakt_EinkaufWertUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kontrakt] ADD 
          [EinkaufWertUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_Kontrakt_EinkaufWertUeberweiser DEFAULT (0) FOR EinkaufWertUeberweiser;"
            });
            // Quantities use Int, so each quantity column is limited to the Int range of about
            // plus or minus 2.1 billion.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KP_EinkaufMengeUeberweiser",
                CommandAlter = @"
          ALTER TABLE [KontraktPosition] ADD 
          [EinkaufMengeUeberweiser] Int NOT NULL,
          CONSTRAINT DF_KontraktPosition_EinkaufMengeUeberweiser DEFAULT (0) FOR EinkaufMengeUeberweiser;"
            });
            // Each constraint name follows DF_<table>_<column>, which keeps names unique even
            // though KontraktPosition, Kondition and Kontrakt receive columns with identical
            // names.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KP_EinkaufWertUeberweiser",
                CommandAlter = @"
          ALTER TABLE [KontraktPosition] ADD 
          [EinkaufWertUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_KontraktPosition_EinkaufWertUeberweiser DEFAULT (0) FOR EinkaufWertUeberweiser;"
            });
            // Kondition receives the same quantity and value pair as KontraktPosition, with the
            // same types and defaults.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kond_EinkaufMengeUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kondition] ADD 
          [EinkaufMengeUeberweiser] Int NOT NULL,
          CONSTRAINT DF_Kondition_EinkaufMengeUeberweiser DEFAULT (0) FOR EinkaufMengeUeberweiser;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kond_EinkaufWertUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kondition] ADD 
          [EinkaufWertUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_Kondition_EinkaufWertUeberweiser DEFAULT (0) FOR EinkaufWertUeberweiser;"
            });
            // From here the OhneUeberweiser variant repeats the three tables in the same order
            // with identical types and defaults.
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kontrakt_EinkaufWertOhneUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kontrakt] ADD 
          [EinkaufWertOhneUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_Kontrakt_EinkaufWertOhneUeberweiser DEFAULT (0) FOR EinkaufWertOhneUeberweiser;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KP_EinkaufMengeOhneUeberweiser",
                CommandAlter = @"
          ALTER TABLE [KontraktPosition] ADD 
          [EinkaufMengeOhneUeberweiser] Int NOT NULL,
          CONSTRAINT DF_KontraktPosition_EinkaufMengeOhneUeberweiser DEFAULT (0) FOR EinkaufMengeOhneUeberweiser;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "KP_EinkaufWertOhneUeberweiser",
                CommandAlter = @"
          ALTER TABLE [KontraktPosition] ADD 
          [EinkaufWertOhneUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_KontraktPosition_EinkaufWertOhneUeberweiser DEFAULT (0) FOR EinkaufWertOhneUeberweiser;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kond_EinkaufMengeOhneUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kondition] ADD 
          [EinkaufMengeOhneUeberweiser] Int NOT NULL,
          CONSTRAINT DF_Kondition_EinkaufMengeOhneUeberweiser DEFAULT (0) FOR EinkaufMengeOhneUeberweiser;"
            });
            lstUpgrade.Add(new DBDefinition
            {
                Name = "Kond_EinkaufWertOhneUeberweiser",
                CommandAlter = @"
          ALTER TABLE [Kondition] ADD 
          [EinkaufWertOhneUeberweiser] Decimal(15, 2) NOT NULL,
          CONSTRAINT DF_Kondition_EinkaufWertOhneUeberweiser DEFAULT (0) FOR EinkaufWertOhneUeberweiser;"
            });
            
            PostUpgradeUpdateDBVersion();
        }
    }
}
