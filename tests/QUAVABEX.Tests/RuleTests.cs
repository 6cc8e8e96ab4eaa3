using System;
using System.Collections.Generic;
using System.Linq;
using QUAVABEX.Optimization;
using QUAVABEX.Search;
using QUAVABEX.Text;
using QUAVABEX.Time;
using Xunit;
using V = QUAVABEX.Search.MultipleSubsetSumSolver.Vector2D;

namespace QUAVABEX.Tests
{
    public class RuleTests
    {
        [Fact]
        public void KoelnerPhonetikCodesWordsAndAppliesTheRRule()
        {
            Assert.Equal("3412", KoelnerPhonetikCalc.CalcKoelnerPhonetik(ERegelR.Immer7, "Wikipedia"));
            Assert.Equal("17863 7253", KoelnerPhonetikCalc.CalcKoelnerPhonetik(ERegelR.Immer7, " Breschnew  Rudolf "));
            // With the rule, R counts only as the first letter.
            Assert.Equal("1863 7253", KoelnerPhonetikCalc.CalcKoelnerPhonetik(ERegelR.NurImAnlaut7, "Breschnew Rudolf"));
        }

        [Fact]
        public void DataMatrixCodeParserReadsGs1AndAscCodes()
        {
            var gs = (char)29;
            var gs1 = DataMatrixCodeParser.Parse("0109012345678901" + "17251231" + "10CH123" + gs + "21SN1", false, out var errors);
            Assert.Equal(("09012345678901", "CH123", "SN1", (DateTime?)new DateTime(2025, 12, 31), true),
                (gs1.GTIN, gs1.Chargenbezeichnung, gs1.Seriennummer, gs1.Verfalldatum, gs1.HasVerfalldatumTag));
            Assert.Empty(errors);
            // Fixed-length fields (best before, net weight) are skipped by their data length.
            Assert.Equal("CH123", DataMatrixCodeParser.Parse("0109012345678901" + "15261231" + "3103000250" + "10CH123", false, out _).Chargenbezeichnung);

            var asc = DataMatrixCodeParser.Parse("[)>" + (char)30 + "06" + gs + "9N110375286414" + gs + "1TABC" + gs + "D271100" + gs + "SXYZ" + (char)30 + (char)4, false, out _);
            // Day 00 stands for the last day of the month, without a day tag.
            Assert.Equal(("110375286414", "ABC", "XYZ", (DateTime?)new DateTime(2027, 11, 30), false),
                (asc.PPN, asc.Chargenbezeichnung, asc.Seriennummer, asc.Verfalldatum, asc.HasVerfalldatumTag));
        }

        [Fact]
        public void DataMatrixCodeParserRejectsOrStripsBadInput()
        {
            var badDate = "0109012345678901" + "17251331" + "10CH123";
            Assert.False(DataMatrixCodeParser.TryParse(badDate, out var poco));
            Assert.Null(poco);
            Assert.False(DataMatrixCodeParser.TryParse("ABCDEF", out _));

            // Ignoring format errors keeps only the identifier.
            var dm = DataMatrixCodeParser.Parse(badDate, true, out var errors);
            Assert.Equal("09012345678901", dm.GTIN);
            Assert.Null(dm.Chargenbezeichnung);
            Assert.Single(errors);

            // Two-digit years more than 20 years ahead belong to the last century.
            Assert.Equal((new DateTime(1946, 1, 31), false),
                DataMatrixCodeParser.ParseVerfallDatum(new DateTime(2024, 1, 1), "460100", false, new List<Tuple<string, Exception>>()).Value);
        }

        [Fact]
        public void DateToolsKnowsAustrianHolidaysAndUltimo()
        {
            Assert.Equal(new DateTime(2024, 3, 31), DateTools.GetOstersonntag(2024));
            Assert.Equal(new DateTime(2025, 4, 20), DateTools.GetOstersonntag(2025));
            Assert.True(DateTools.IsFeiertag(new DateTime(2024, 5, 30, 13, 0, 0))); // Fronleichnam
            Assert.False(DateTools.IsWorkday(new DateTime(2024, 10, 26), DateTools.WorkWeekMoSa));
            // 31 March 1997 is Easter Monday, so the last workday is Friday the 28th (Saturday with a Mo-Sa week).
            Assert.Equal(new DateTime(1997, 3, 28), DateTools.GetUltimoFor(new DateTime(1997, 3, 15, 10, 0, 0), DateTools.WorkWeekMoFr));
            Assert.Equal(new DateTime(1997, 3, 29), DateTools.GetUltimoFor(new DateTime(1997, 3, 15), DateTools.WorkWeekMoSa));
        }

        [Fact]
        public void BinaryKnapsackFillsExactWeightsWithTheBestValue()
        {
            var solver = new BinaryKnapsackDynamicProgrammingDecimalValues<(int w, decimal v)>(e => e.w, e => e.v);
            var items = new[] { (2, 3m), (3, 4m), (4, 5m), (5, 6m) };

            var best = solver.SolveForSingle(items, 5);
            Assert.Equal((5, 7m), (best.Weight, best.Value));
            Assert.Equal(new[] { (2, 3m), (3, 4m) }, best.Elements.OrderBy(e => e.Item1));
            Assert.Equal(new[] { 2, 3, 4, 5 }, solver.SolveForAllWeights(items, 5).Select(r => r.Weight));

            // Equal values: the smallest exact weight wins.
            var tie = solver.SolveForSingle(new[] { (1, 5m), (2, 5m) }, 2);
            Assert.Equal((1, 5m), (tie.Weight, tie.Value));
            Assert.Throws<ArgumentException>(() => solver.SolveForSingle(new[] { (1, 0m) }, 2));
        }

        [Fact]
        public void MultipleSubsetSumSolverPacksCommoditiesIntoCapacities()
        {
            var data = new MultipleSubsetSumSolver.ProblemData("packen",
                new[] { new V(2, 2), new V(3, 3), new V(1, 1) }, new[] { new V(3, 3), new V(3, 3) });
            var node = new MultipleSubsetSumSolver(data).Run(default);
            Assert.True(node.Solution);

            var kisten = new[] { "K1", "K2" };
            var waren = new[] { "klein", "gross", "mittel" };
            var gewicht = new Dictionary<string, V> { ["klein"] = new V(1, 1), ["gross"] = new V(3, 3), ["mittel"] = new V(2, 2) };
            var sol = MultipleSubsetSumSolver.ApplyAllAssignments(node, waren, w => gewicht[w], kisten, k => new V(3, 3), true);
            Assert.Equal(3, sol.Assignments.Length);
            Assert.Empty(sol.UnusedCommodities);
            Assert.Empty(sol.RemainingCapacities);
            var grossKiste = sol.Assignments.Single(a => a.commodity == "gross").capacity;
            Assert.All(sol.Assignments.Where(a => a.commodity != "gross"), a => Assert.NotEqual(grossKiste, a.capacity));

            // Too big for every capacity: no solution, and the best partial packing is reported.
            var unsolvable = new MultipleSubsetSumSolver(new MultipleSubsetSumSolver.ProblemData("zu gross",
                new[] { new V(4, 4), new V(1, 1) }, new[] { new V(3, 3) })).Run(default);
            Assert.False(unsolvable.Solution);
            Assert.True(unsolvable.Unsolvable);
        }
    }
}
