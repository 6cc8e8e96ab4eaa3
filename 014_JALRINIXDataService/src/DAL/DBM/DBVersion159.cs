/*
 * Adds a nullable Menge column to Alphaschein and widens Belegnummer to nvarchar(255) in
 * Alphaschein, Tageslieferschein, Gutschrift and Rechnung, with one definition per table.
 */
using System;
using System.Xml.Serialization;
using JALRINIX.DataService.DAL.DBM;

namespace JALRINIX.DataService.DAL.DBM
{
    #region Reko8

    /// <summary>
    /// Reko8 Anpasssungen
    /// </summary>
    public class DBVersion159 : DBVersionBase, IDBVersionInit
    {
        #region IDBVersionInit Members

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

            // Decimal(15, 2) allows fractional quantities such as 2.50; existing rows get NULL.
            lstUpgrade.Add(new DBDefinition() { Name = "AlphascheinMenge", CommandAlter = @"ALTER TABLE [dbo].[Alphaschein] ADD [Menge] Decimal(15, 2)" });

            // Widening keeps existing values intact. The four statements touch different tables,
            // so their order among themselves does not matter.
            lstUpgrade.Add(new DBDefinition() { Name = "AlphascheinBelegnummerLaenge", CommandAlter = @"ALTER TABLE [dbo].[Alphaschein] ALTER COLUMN Belegnummer nvarchar(255)" });
            lstUpgrade.Add(new DBDefinition() { Name = "TageslieferscheinBelegnummerLaenge", CommandAlter = @"ALTER TABLE [dbo].[Tageslieferschein] ALTER COLUMN Belegnummer nvarchar(255)" });
            lstUpgrade.Add(new DBDefinition() { Name = "GutschriftBelegnummerLaenge", CommandAlter = @"ALTER TABLE [dbo].[Gutschrift] ALTER COLUMN Belegnummer nvarchar(255)" });
            lstUpgrade.Add(new DBDefinition() { Name = "RechnungBelegnummerLaenge", CommandAlter = @"ALTER TABLE [dbo].[Rechnung] ALTER COLUMN Belegnummer nvarchar(255)" });

            PostUpgradeUpdateDBVersion();
        }

        #endregion
    }

    #endregion
}
