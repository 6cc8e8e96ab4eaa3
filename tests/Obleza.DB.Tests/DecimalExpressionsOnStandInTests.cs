using System;
using System.Data.OleDb;
using System.IO;
using Xunit;

namespace Obleza.DB.Tests
{
    /// <summary>
    /// Aggregates and arithmetic over decimal columns read as decimal, as SQL Server types them, also where the
    /// values are whole (AlphascheinDao.FindEager reads SUM(..) columns of a subquery with CheckForDBNull&lt;decimal?&gt;).
    /// </summary>
    public class DecimalExpressionsOnStandInTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "obleza-decimal-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void SumOfWholeDecimalsIsDecimalAndSumOfIntsStaysInt()
        {
            SqlServerStandIn.StandInSettings.DataFolder = _folder;
            using (var cn = new OleDbConnection("Provider=SQLOLEDB;Data Source=localhost;Initial Catalog=ObSum;User ID=ProgHD;Password=x"))
            {
                cn.Open();
                foreach (var sql in new[] { "CREATE TABLE [Pos] ([Menge] Decimal(15,2) NOT NULL, [Wert] Decimal(15,2) NOT NULL, [PosNr] Int NOT NULL)",
                    "INSERT INTO [Pos] ([Menge], [Wert], [PosNr]) VALUES (4, 10, 1), (2, 4, 2)" })
                {
                    using (var cmd = new OleDbCommand(sql, cn)) cmd.ExecuteNonQuery();
                }
                using (var cmd = new OleDbCommand("SELECT p.WeMenge, p.WeWert, p.PosNr FROM (SELECT SUM(Menge) AS WeMenge, SUM(Wert / Menge) AS WeWert, MAX(PosNr) AS PosNr FROM [Pos]) p", cn))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(6m, r.CheckForDBNull<decimal>(0));
                    Assert.Equal(4.5m, r.CheckForDBNull<decimal?>(1));
                    Assert.Equal(2, r.CheckForDBNull<int>(2));
                }
            }
        }
    }
}
