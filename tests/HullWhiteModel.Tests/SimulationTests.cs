/*
 * Runs whole simulations through Simulation and compares the CSV files it writes with values
 * computed from the curves. Run sets the maturity range "1-3,9" with step 1 and lets each test
 * choose the number source. It then starts the forward rate count, and its completion callback
 * ends the count and starts the simulations, which write files with the given prefix into the
 * per-instance temporary folder. Either the done callback or SimulationFailed completes one
 * TaskCompletionSource, and the test waits on it for up to 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HullWhiteModel.Configuration;
using Xunit;

namespace HullWhiteModel.Tests
{
    /// <summary>
    /// Each test drives the engine the way btnSimStart_Click and its callbacks do.
    /// </summary>
    public class SimulationTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("hw-sim-").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static NelsonSiegelConfiguration NelsonSiegelConfig()
        {
            return new NelsonSiegelConfiguration(0.03, -0.01, 0.02, 2, 0.1, 0.01, 5, 1);
        }

        /// <summary>
        /// Returns the simulation and the message of SimulationFailed, or null when the run is done.
        /// </summary>
        private (Simulation, string) Run(IConfiguration config, int count, Action<Simulation> setUp, string prefix = "run")
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            // The invariant culture makes the files use dot decimals, which keeps the comma split
            // and the parsing in Rows consistent; finally restores the previous culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var simulation = new Simulation(config, count);
                var finished = new TaskCompletionSource<string>();
                // TrySetResult lets only the first outcome count if both callbacks fire.
                simulation.SimulationFailed += message => finished.TrySetResult(message);
                simulation.SetYtTRange(new RangeParser().ParseRange("1-3,9"), 1);
                setUp(simulation);
                simulation.BeginFTCount(() =>
                {
                    // Simulations start only from inside the count's callback, after EndFTCount,
                    // so the forward rates are finished before any path is run.
                    simulation.EndFTCount();
                    simulation.BeginSimulations(() => finished.TrySetResult(null), null, Path.Combine(folder, prefix));
                });
                // The timeout makes a stalled run fail the test instead of hanging it.
                Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(60)));
                return (simulation, finished.Task.Result);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        private string[] Lines(string file)
        {
            return File.ReadAllLines(Path.Combine(folder, file));
        }

        private static double[][] Rows(string[] lines)
        {
            // Skips the header line and parses every comma-separated field of each row.
            return lines.Skip(1).Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        }

        private static double NelsonSiegelRate(NelsonSiegelConfiguration config, double t)
        {
            var curve = new NelsonSiegel();
            curve.SetConfiguration(config);
            return curve.GetValue(t);
        }

        [Fact]
        public void GeneratedNumbersGiveOneRowPerPathAndGridTimeStartingOnTheCurve()
        {
            var config = NelsonSiegelConfig();
            var (simulation, failure) = Run(config, 3, s => s.SetRandomNumbers(7));

            Assert.Null(failure);
            string[] lines = Lines("run_YtT.csv");
            // Maturity 9 in the range gives no column here, with the horizon at 5 years.
            Assert.Equal("n,t,T-t=1y,T-t=2y,T-t=3y", lines[0]);
            // One header plus 3 paths times 6 grid times, t = 0 to 5 at frequency 1.
            Assert.Equal(1 + 3 * 6, lines.Length);
            double[][] starts = Rows(lines).Where(r => r[1] == 0).ToArray();
            Assert.Equal(new double[] { 1, 2, 3 }, starts.Select(r => r[0]).OrderBy(n => n));
            foreach (double[] row in starts)
            {
                for (int m = 1; m <= 3; m++)
                {
                    // Columns 0 and 1 hold n and t, so maturity m is in column m + 1; at t = 0 the
                    // value is the continuous curve rate turned into an annual one, exp(R(m)) - 1.
                    Assert.Equal(Math.Exp(NelsonSiegelRate(config, m)) - 1, row[m + 1], 12);
                }
            }
            // GraphData is expected to hold one entry for each of the 3 paths.
            Assert.Equal(3, simulation.GraphData.Count);
        }

        [Fact]
        public void SvenssonConfigurationRunsOnTheSvenssonCurve()
        {
            var config = new SvenssonConfiguration(0.03, -0.01, 0.02, 0.005, 2, 5, 0.1, 0.01, 5, 1);
            Run(config, 1, s => s.SetRandomNumbers(7));

            double[] start = Rows(Lines("run_YtT.csv"))[0];
            for (int m = 1; m <= 3; m++)
            {
                // The Svensson rate is the Nelson-Siegel rate from the same first parameters plus
                // beta3 times ((1 - e^-x)/x - e^-x), with x = m / gamma2 = m / 5 and beta3 =
                // 0.005.
                double x = m / 5.0;
                double rate = NelsonSiegelRate(config, m) + 0.005 * ((1 - Math.Exp(-x)) / x - Math.Exp(-x));
                Assert.Equal(Math.Exp(rate) - 1, start[m + 1], 12);
            }
        }

        [Fact]
        public void NumbersFromAFileGiveTheSameRunTwice()
        {
            string numbers = Path.Combine(folder, "numbers.csv");
            // Forty fixed values, each i * 0.0237 mod 0.98 plus 0.01, so they stay between 0.01
            // and 0.99; for example i = 1 gives 0.0337.
            File.WriteAllText(numbers, string.Join(",", Enumerable.Range(1, 40).Select(i => (i * 0.0237 % 0.98 + 0.01).ToString("0.000000", CultureInfo.InvariantCulture))));

            Assert.Null(Run(NelsonSiegelConfig(), 3, s => s.SetNumbersFile(numbers), "first").Item2);
            Run(NelsonSiegelConfig(), 3, s => s.SetNumbersFile(numbers), "second");

            // Both runs read the same numbers, so their files must match line for line.
            Assert.Equal(Lines("first_YtT.csv"), Lines("second_YtT.csv"));
        }

        /// <summary>
        /// The short rate is linear in the shocks, so ln(1+Y) summed over a path and its mirror is
        /// the same for every pair.
        /// </summary>
        private double[][] PairDifferences(bool antithetic)
        {
            string prefix = antithetic ? "antithetic" : "plain";
            // The same seed is used with and without antithetic draws, so only the flag differs
            // between the two runs.
            Run(NelsonSiegelConfig(), 4, s => { s.SetRandomNumbers(11); s.Antithetic = antithetic; }, prefix);
            double[][] rows = Rows(Lines(prefix + "_YtT.csv"));
            // Paths 1 and 2 form one pair and paths 3 and 4 the other; log takes the i-th row of
            // path n in time order and the value in column j.
            Func<int, int, int, double> log = (n, i, j) => Math.Log(1 + rows.Where(r => r[0] == n).ElementAt(i)[j]);
            return Enumerable.Range(0, 6).Select(i => Enumerable.Range(2, rows[i].Length - 2)
                .Select(j => log(1, i, j) + log(2, i, j) - log(3, i, j) - log(4, i, j)).ToArray()).ToArray();
        }

        [Fact]
        public void AntitheticPairsMirrorEachOther()
        {
            Assert.All(PairDifferences(true).SelectMany(d => d), d => Assert.Equal(0, d, 12));
            // Without antithetic draws at least one difference is above 1e-6, which shows that a
            // zero result comes from the pairing.
            Assert.Contains(PairDifferences(false).SelectMany(d => d), d => Math.Abs(d) > 1e-6);

            // With T-t = 0 the table holds the short rate. The mean of a pair is the path without
            // noise, f(0,t) + sigma^2/(2a^2)*(1-exp(-at))^2.
            var config = NelsonSiegelConfig();
            Run(config, 2, s => { s.SetRandomNumbers(11); s.Antithetic = true; s.SetYtTRange(new List<int> { 0 }, 1); }, "rates");
            double[][] rows = Rows(Lines("rates_YtT.csv"));
            var curve = new NelsonSiegel();
            curve.SetConfiguration(config);
            for (int t = 0; t <= 5; t++)
            {
                // With a = 0.1 and sigma = 0.01, sigma^2/(2a^2) is 0.005; at t = 5, c is about
                // 0.3935 and the added term is about 0.00077.
                double c = 1 - Math.Exp(-0.1 * t);
                // ElementAt(t) works because at frequency 1 each path's rows are yearly, so row t
                // is year t.
                double mean = (rows.Where(r => r[0] == 1).ElementAt(t)[2] + rows.Where(r => r[0] == 2).ElementAt(t)[2]) / 2;
                Assert.Equal(curve.GetFT(t) + 0.01 * 0.01 / (2 * 0.1 * 0.1) * c * c, mean, 12);
            }
        }

        [Fact]
        public void OneSimulationOutputsCoverEveryMaturityFromZeroToT()
        {
            var config = NelsonSiegelConfig();
            Run(config, 2, s => { s.SetRandomNumbers(3); s.YtTOneSimulation = true; s.PtTOneSimulation = true; });

            // The one-simulation files are expected to have one column for each whole year from T
            // = 0 to the horizon of 5.
            string header = "t,T=0y,T=1y,T=2y,T=3y,T=4y,T=5y";
            Assert.Equal(header, Lines("run_YtTOneSimulation.csv")[0]);
            string[] prices = Lines("run_PtTOneSimulation.csv");
            Assert.Equal(header, prices[0]);
            double[] start = Rows(prices)[0];
            // The bond price at maturity 0 is 1, and at maturity m it is exp(-R(m) * m).
            Assert.Equal(1, start[1], 12);
            for (int m = 1; m <= 5; m++)
            {
                Assert.Equal(Math.Exp(-NelsonSiegelRate(config, m) * m), start[m + 1], 12);
            }
        }

        [Fact]
        public void FailuresAreReportedThroughSimulationFailed()
        {
            // The relative path places the output in a "missing" subfolder that does not exist, so
            // writing the first file fails and the message names its full path.
            string noFolder = Path.Combine("missing", "run");
            Assert.Equal("IO Error: " + Path.Combine(folder, noFolder) + "_YtT.csv", Run(NelsonSiegelConfig(), 1, s => s.SetRandomNumbers(1), noFolder).Item2);

            // A missing numbers file is expected to be reported through SimulationFailed with this
            // text rather than thrown.
            string failure = Run(NelsonSiegelConfig(), 1, s => s.SetNumbersFile(Path.Combine(folder, "absent.csv"))).Item2;
            Assert.Equal("Specified file has not been found", failure);
        }
    }
}
