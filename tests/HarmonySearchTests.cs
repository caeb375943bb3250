/*
 * xUnit tests for the four harmony search variants. Each test gets a fresh instance whose
 * constructor resets the shared static Constants to small fixed values with a seeded Random, and
 * whose Dispose deletes that test's temp folder. The Create helper builds and fills a search the
 * way a caller does before Run. The tests check the CSV and XML files that Run writes, removal of
 * a stale CSV after a failed run, how Gbhslem reads its extra arguments, which values the LEM
 * rules admit, and how UpdateHm replaces rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Example;
using HarmonySearch.GlobalBestHarmonySearch;
using HarmonySearch.GlobalBestHarmonySearchLEM;
using HarmonySearch.HarmonyFamily;
using HarmonySearch.HarmonySearch;
using HarmonySearch.ImprovedHarmonySearch;
using prism;
using Xunit;

// Constants is static and shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HarmonySearch.Tests
{
    public class HarmonySearchTests : IDisposable
    {
        /// <summary>
        /// A new Guid folder per test instance keeps the output of different tests from mixing; the
        /// constructor points SaveDirectory into it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Sphere _sphere = new Sphere();

        public HarmonySearchTests()
        {
            Directory.CreateDirectory(_folder);
            Constants.SaveDirectory = Path.Combine(_folder, "out");
            // A fixed seed makes each run repeatable, so thresholds such as the 0.01 bound on the
            // result can be checked deterministically.
            Constants.Rand = new Random(7);
            Constants.NumberOfDimensions = 2;
            Constants.Hms = 5;
            Constants.Hmcr = 0.9;
            Constants.Par = 0.3;
            Constants.Rcr = 0.9;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Creates the algorithm and fills its memory, as a caller does before Run.
        /// </summary>
        private HarmonyFamily.HarmonyFamily Create(string algoritmo)
        {
            HarmonyFamily.HarmonyFamily search;
            switch (algoritmo)
            {
                case "HS": search = new Hs(); break;
                case "IHS": search = new IHS(); break;
                case "GHS": search = new GBHS(); break;
                // Any tag other than the first three builds a Gbhslem, which is how "GHSLEM"
                // reaches it.
                default: search = new Gbhslem(); break;
            }
            search.Hm = new HarmonySolutionArray[Constants.Hms];
            search.InitializeHarmonyMemory(_sphere);
            return search;
        }

        [Theory]
        [InlineData("HS")]
        [InlineData("IHS")]
        [InlineData("GHS")]
        [InlineData("GHSLEM")]
        public void RunMinimizesAndWritesOneCsvRowPerIteration(string algoritmo)
        {
            Constants.Ni = 2000;
            var search = Create(algoritmo);
            // The test expects the CSV in a folder named after the function, which
            // Function.ToString returns, and named by the algorithm tag.
            var csvPath = Constants.SaveDirectory + @"\Sphere\" + algoritmo + "Prueba.csv";
            var initialBest = search.Hm.Min(h => h.Fitness);

            var result = search.Run(false, _sphere, search.Hm);

            // Run returns the best fitness as a string, so it is compared with the ToString of the
            // best memory row.
            Assert.Equal(search.Hm[search.BestPosition()].Fitness.ToString(), result);
            Assert.True(double.Parse(result) <= initialBest);
            Assert.True(double.Parse(result) < 0.01);
            var rows = File.ReadAllLines(csvPath).Select(double.Parse).ToList();
            // Ni + 1 rows are expected: row 0 holds the best fitness of the initial memory, then
            // one row per iteration, and no row may be higher than the one before it.
            Assert.Equal(Constants.Ni + 1, rows.Count);
            Assert.Equal(initialBest, rows[0]);
            for (var i = 1; i < rows.Count; i++)
                Assert.True(rows[i] <= rows[i - 1]);
        }

        /// <summary>
        /// Throws on about 1% of evaluations, drawing from the shared seeded Random, so over 2000
        /// iterations a throw is all but certain.
        /// </summary>
        private class Failing : Sphere
        {
            public override double ValueFunction(double[] variables)
            {
                if (Constants.Rand.NextDouble() < 0.01) throw new InvalidOperationException();
                return base.ValueFunction(variables);
            }
        }

        [Theory]
        [InlineData("HS")]
        [InlineData("IHS")]
        [InlineData("GHS")]
        [InlineData("GHSLEM")]
        public void RunThatFailsLeavesNoStaleCsv(string algoritmo)
        {
            Constants.Ni = 2000;
            var csvPath = Constants.SaveDirectory + @"\Sphere\" + algoritmo + "Prueba.csv";
            // A file from an earlier run is planted first; the test expects a failed run to leave
            // no CSV behind at all.
            File.WriteAllText(csvPath, "stale");
            var search = Create(algoritmo);

            Assert.Throws<InvalidOperationException>(() => search.Run(false, new Failing(), search.Hm));
            Assert.False(File.Exists(csvPath));
        }

        [Theory]
        [InlineData("HS")]
        [InlineData("IHS")]
        [InlineData("GHS")]
        [InlineData("GHSLEM")]
        public void DebugRunWritesOneXmlIterationWithFiveVectorsPerCycle(string algoritmo)
        {
            Constants.Ni = 20;
            var search = Create(algoritmo);
            search.Run(true, _sphere, search.Hm);

            // The debug XML sits directly in SaveDirectory rather than in the per-function folder;
            // Ni iteration elements are expected, numbered from 1, so the first has iteracionValue
            // "1", each with five vector elements.
            var iteraciones = XDocument.Load(Constants.SaveDirectory + @"\" + algoritmo + "Prueba.xml")
                .Root.Elements("iteracion").ToList();
            Assert.Equal(Constants.Ni, iteraciones.Count);
            for (var i = 0; i < iteraciones.Count; i++)
            {
                Assert.Equal((i + 1).ToString(), (string) iteraciones[i].Attribute("iteracionValue"));
                Assert.Equal(5, iteraciones[i].Elements("vector").Count());
            }
        }

        [Theory]
        [InlineData("0.5", 0.5)]
        [InlineData("lineal", 0.9)]
        [InlineData("linealinversa", 0.1)]
        [InlineData("exponencial", -1)]
        public void GbhslemArgsSetRcrByNumberOrSchedule(string rcr, double expected)
        {
            Constants.Ni = 100;
            // The negative value marks the exponential case, whose expected Rcr is computed here
            // from Constants.BwMax with Ni = 100; the other cases give the number directly or a
            // schedule's fixed value.
            if (expected < 0)
                expected = Constants.BwMax * Math.Exp(Math.Log(1 / 9.0) / Constants.Ni * (Constants.Ni + 1));

            var search = Create("GHSLEM");
            // The string goes in as the first extra argument, the one Gbhslem reads as an Rcr
            // number or schedule name.
            search.Run(false, _sphere, search.Hm, rcr);

            Assert.Equal(expected, Constants.Rcr, 1e-12);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GbhslemFixedParCopiesFromTheBestOnlyWhenTrue(bool fixedPar)
        {
            Constants.Ni = 1;
            Constants.NumberOfDimensions = 4;
            // With Hmcr and Par at 1 and a single iteration, every variable of the new harmony
            // comes from memory, so its source can be checked.
            Constants.Hmcr = 1;
            Constants.Par = 1;
            var search = Create("GHSLEM");
            // The columns and the best row are copied before Run, since Run may overwrite memory
            // rows.
            var columns = search.Hm.Select(h => h.Variables.ToArray()).ToList();
            var best = columns[search.BestPosition()];

            // null fills the Rcr slot so that the second extra argument carries the fixed Par
            // flag.
            search.Run(false, _sphere, search.Hm, null, fixedPar);

            for (var i = 0; i < Constants.NumberOfDimensions; i++)
            {
                var value = search.NewHarmony.GetVariables(i);
                if (fixedPar)
                    Assert.Contains(value, best);
                else
                    Assert.Contains(value, columns.Select(c => c[i]));
            }
        }

        /// <summary>
        /// The fitness is the sphere value x² + y²; for example Solution(3, 4) has fitness 25.
        /// </summary>
        private static HarmonySolutionArray Solution(double x, double y)
        {
            var solution = new global::HarmonySearch.HarmonySearch.HarmonySolution { Fitness = x * x + y * y };
            solution.Variables[0] = x;
            solution.Variables[1] = y;
            return solution;
        }

        [Fact]
        public void LemRulesHoldTheBestSamplesAndNotTheWorst()
        {
            // Fitnesses are 25, 0.05, 0.5, 25 and 0.1, so rows 1 and 4 are the two best and rows 0
            // and 3 the two worst.
            var hm = new[] { Solution(3, 4), Solution(0.1, 0.2), Solution(0.5, 0.5), Solution(4, 3), Solution(0.3, 0.1) };
            var table = new Gbhslem().ConvertirHm(hm, 2, -5, 5, 0.01);
            var rules = new List<Rule>();

            new LEM(-5, 5, 0.01).GenerateFullRule(table, new List<int> { 0, 1 }, rules);

            // One rule is expected for each of the two attributes, whatever their order in the
            // list.
            Assert.Equal(new[] { 0, 1 }, rules.Select(r => r.OriginalPositionOfAttribute).OrderBy(p => p));
            foreach (var rule in rules)
            {
                Func<double, bool> inside = v => v >= rule.RuleMinValue && v <= rule.RuleMaxValue;
                var position = rule.OriginalPositionOfAttribute;
                Assert.True(inside(hm[1].GetVariables(position)) && inside(hm[4].GetVariables(position)));
                Assert.False(inside(hm[0].GetVariables(position)) || inside(hm[3].GetVariables(position)));
            }
        }

        [Fact]
        public void UpdateHmReplacesTheWorstOnlyWithAStrictlyBetterHarmony()
        {
            // Fitnesses are 2, 8, 1, 8, 1, with the worst tied at rows 1 and 3.
            var search = new Hs { Hm = new[] { Solution(1, 1), Solution(2, 2), Solution(0, 1), Solution(2, 2), Solution(1, 0) } };

            // A harmony of fitness 8 only ties the worst, so the memory must stay unchanged.
            search.NewHarmony = Solution(2, 2);
            search.UpdateHm();
            Assert.Equal(new double[] { 2, 8, 1, 8, 1 }, search.Hm.Select(h => h.Fitness));

            // Fitness 0 replaces row 1, the first of the tied worst rows, while row 3 keeps its 8.
            search.NewHarmony = Solution(0, 0);
            search.UpdateHm();
            Assert.Equal(new double[] { 2, 0, 1, 8, 1 }, search.Hm.Select(h => h.Fitness));
        }
    }
}
