/*
 * Simulates short-rate paths with mean reversion a and volatility sigma, and writes yields derived
 * from them to CSV files. The constructor picks a curve from the configuration and sizes every
 * time grid to T*freq+1 points. RT, AtT and fM0 read ft, which only FTCount fills, so BeginFTCount
 * should complete first. BeginSimulations opens the YtT writer, then on a background task chooses
 * generated or file numbers and runs the paths either in parallel or in order. Each path's rates
 * go through YtTCount to the writer's buffer and to graphData. The cancel flag, the progress
 * counters and the SimulationFailed event are shared between the caller's thread and the worker
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HullWhiteModel.Configuration;
using HullWhiteModel.CSV;

namespace HullWhiteModel
{
    public class Simulation
    {
        /// <summary>
        /// Caps how many per-path output grids AddGraphData keeps; grids from later paths are not
        /// stored.
        /// </summary>
        private const int graphLimit = 10;

        /// <summary>
        /// Raised with a message when a file cannot be opened or read. Failures on the YtT file or
        /// the numbers file stop the run; failures on the one-simulation files do not.
        /// </summary>
        public event Action<string> SimulationFailed;


        private IBasicYieldCurve curve;

        #region userInput
        private double a;
        private double sigma;
        /// <summary>
        /// Horizon in years. With freq steps per year it sets sizeOfArray; for example T=10 and
        /// freq=12 give 121 grid points.
        /// </summary>
        private int T;
        private int freq;
        private int simCount;
        /// <summary>
        /// Set equal to a in the constructor; RT uses it alongside a in the drift terms.
        /// </summary>
        private double aFreq;
        /// <summary>
        /// Forward rate at each grid point j, at time j/freq. FTCount fills it.
        /// </summary>
        private double[] ft;
        private int sizeOfArray;

        private RandomNumbersParser parser;
        private int seed;
        private string numbersFilename;
        /// <summary>
        /// True draws epsilon from Random; false reads numbers from numbersFilename. Whichever of
        /// SetRandomNumbers or SetNumbersFile runs last decides.
        /// </summary>
        private bool randomNums = true;

        /// <summary>
        /// Output maturities in outFrequency units. SetYtTRange sorts them in ascending order, and
        /// YtTCount relies on that order when it breaks.
        /// </summary>
        private List<int> years;
        private int outFrequency;

        private bool pttOneSim = false;
        private bool yttOneSim = false;

        private bool antithetic = false;

        #endregion

        #region statistics
        private NINumbersManager ninmanager;


        /// <summary>
        /// Shared by parallel paths, so AddGraphData adds to it under a lock on the list.
        /// </summary>
        List<double[,]> graphData = new List<double[,]>();

        private bool ftFinished = false;
        private int ftCounts = 0;
        /// <summary>
        /// Finished paths, read by SimulationProgress.
        /// </summary>
        private int simulationsDone = 0;
        #endregion

        private string filepath;

        #region Constructors
        public Simulation(IConfiguration configuration, int simcount)
        {

            this.a = configuration.A;
            this.sigma = configuration.Sigma;

            T = configuration.T;
            freq = configuration.Frequency;


            simCount = simcount;
            aFreq = a; // T = 1, R(t) je vzdy za rok, nie za mesiac.
            // Only these two configuration types pick a curve; any other leaves curve null and the
            // next line throws. Svensson is tested first, as it derives from Nelson-Siegel.
            if (configuration is SvenssonConfiguration)
            {
                curve = new Svensson();
            }
            else if (configuration is NelsonSiegelConfiguration)
            {
                curve = new NelsonSiegel();

            }
            curve.SetConfiguration(configuration);

            // The extra point holds t=0; for example T=5 and freq=4 give 21 points.
            sizeOfArray = T * freq + 1;

            ft = new double[sizeOfArray];
        }



        #endregion


        /// <summary>
        /// A seed of 0 later gives a time-seeded Random; any other seed gives a repeatable stream.
        /// </summary>
        public void SetRandomNumbers(int seed)
        {
            randomNums = true;
            this.seed = seed;
        }

        public void SetNumbersFile(string filename)
        {
            randomNums = false;
            this.numbersFilename = filename;

        }

        /// <summary>
        /// Sorts the caller's list in place and keeps that same list. It then removes entries from
        /// the top while year/frequency exceeds T. The loop stops at i&gt;0, so the smallest entry
        /// always stays. For example, T=10, frequency=1 and years {15,5,12} give {5,12,15}, then 15
        /// and 12 are removed, leaving {5}.
        /// </summary>
        public void SetYtTRange(List<int> years, int frequency)
        {
            this.outFrequency = frequency;
            years.Sort();

            for (int i = years.Count - 1; i > 0; i--)
            {
                if (Convert.ToDouble(years[i]) / frequency > T)
                {
                    years.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }

            this.years = years;
        }

        /// <summary>
        /// Write-only flags that YtTCount reads only while handling path 0.
        /// </summary>
        public bool PtTOneSimulation
        {
            set
            {
                this.pttOneSim = value;
            }
        }

        public bool YtTOneSimulation
        {
            set
            {
                this.yttOneSim = value;
            }
        }

        /// <summary>
        /// Passed to NINumbersManager. When set, paths run sequentially even with generated
        /// numbers.
        /// </summary>
        public bool Antithetic
        {
            set
            {
                this.antithetic = value;
            }
        }




        /// <summary>
        /// Returns at once. FTCount runs on a thread-pool task and then calls callback, so
        /// EndFTCount is only valid after that callback.
        /// </summary>
        public void BeginFTCount(Action callback)
        {

            Task task = new Task(() => { FTCount(callback); });
            task.Start();
        }

        private void FTCount(Action callback)
        {
            ftCounts = 0;
            
            

            for (int j = 0; j < sizeOfArray; j++)
            {

                // Grid time in years; for example j=6 with freq=12 gives 0.5.
                double count = Convert.ToDouble(j) / freq;
                ft[j] = curve.GetFT(count);
                ftCounts++;

            }



            ftFinished = true;
            if (callback != null)
            {
                callback();
            }

        }

        public int FTCountProgress
        {
            // Percent of grid points done, rounded; for example 60 of 121 is 49.6, which rounds to
            // 50.
            get { return Convert.ToInt32(100*(((double)ftCounts) / sizeOfArray )); }
        }

        public double[] EndFTCount()
        {
            if (!ftFinished) { throw new Exception("FT has not been counted yet."); }
            return ft;
        }




        /// <summary>
        /// Volatile so that loop bodies on worker threads see the write from CancelSimulation.
        /// BeginSimulations resets it to false.
        /// </summary>
        private volatile bool cancel = false;

        /// <summary>
        /// Resets state, creates &lt;filepath&gt;_YtT.csv and returns. If the file cannot be
        /// created, it raises SimulationFailed and starts no task. The writer is told that each
        /// path fills sizeOfArray * years.Count cells.
        /// </summary>
        public void BeginSimulations(Action callback, Action simulationDoneCallback, string filepath)
        {
            this.graphData.Clear();
            this.cancel = false;
            this.simulationsDone = 0;
            this.filepath = filepath;


            try
            {

                YtTWriter = new YtTWriter(filepath + "_YtT.csv", sizeOfArray * years.Count, this.years, this.freq, this.outFrequency);
            }
            catch (Exception)
            {
                if (SimulationFailed != null) { SimulationFailed("IO Error: " + filepath + "_YtT.csv"); }
                return;
            }
            Task task = new Task(() => {
                SimulationCount(callback, simulationDoneCallback);
            });
            task.Start();

        }


        private YtTWriter YtTWriter;

        private void SimulationCount(Action callback, Action simulationDoneCallback)
        {

            //nacitanie nahodnych cisel

            if (seed == 0)
            {
                rnd = new Random();
            }
            else
            {
                rnd = new Random(seed);
            }

            if (randomNums == false)
            {
                try
                {
                    parser = new RandomNumbersParser(numbersFilename, false);
                }
                catch (Exception e)
                {
                    // Closes the already opened YtT file before giving up, so its handle is not
                    // left open.
                    YtTWriter.Close();
                    if (SimulationFailed != null) { SimulationFailed(e.Message); }
                    return;
                }
                
                ninmanager = new NINumbersManager(parser, antithetic);
            }
            else
            {
                ninmanager = new NINumbersManager(rnd, antithetic);
            }

            // Parallel.For is used only for generated numbers without antithetic pairing. The
            // other modes use the ordered loop, so numbers are consumed path by path.
            if (randomNums == true && antithetic == false)
            {
                ParallelSimulation(simulationDoneCallback);
            }
            else
            {
                SequenceSimulation(simulationDoneCallback);
            }
            

            if (!randomNums)
            {
                parser.Close();
            }

            if (callback != null)
            {
                callback();
            }
        }



        /// <summary>
        /// Iterations may finish in any order, so grids reach the writer in completion order. The
        /// writer's n column follows that order, not the loop index i.
        /// </summary>
        private void ParallelSimulation(Action simulationDoneCallback)
        {
            Parallel.For(0, simCount, (i, loopstate) =>
            {
                // Stop keeps new iterations from starting, and the current one ends here.
                if (cancel)
                {
                    loopstate.Stop();
                    return;
                }

                double[] rt = RT();

                YtTWriter.AddToBuffer(YtTCount(years, i, rt));

                simulationsDone++;

                if (simulationDoneCallback != null) { simulationDoneCallback(); }
            });

            // Writes whatever remains queued, including the paths completed before a cancel, and
            // then releases the file.
            YtTWriter.ClearBuffer();

            YtTWriter.Close();

        }

        private void SequenceSimulation(Action simulationDoneCallback)
        {
            for (int i = 0; i < simCount; i++)
            {
                if (cancel) { break; }

                double[] rt = RT();

                YtTWriter.AddToBuffer(YtTCount(years, i, rt));

                simulationsDone++;

                if (simulationDoneCallback != null) { simulationDoneCallback(); }
            }
            YtTWriter.ClearBuffer();

            YtTWriter.Close();
        }

        /// <summary>
        /// Percent as a double; for example 250 of 1000 paths gives 25.0.
        /// </summary>
        public double SimulationProgress
        {
            get { return 100.0 * (((double)simulationsDone) / simCount); }
        }

        //********************************RT**********************************

        Random rnd;

        //zavolanie pre 1 simulaciu RT
        public double[] RT()
        {
            // Advances ninmanager to a new path before any epsilon is drawn for it.
            ninmanager.NextIteration();



            if (randomNums == true)
            {
                return RTCountRandomNums();
            }
            else
            {
                return RTCountFileNums();
            }


        }

        private double[] RTCountFileNums()
        {
            double[] rt = new double[sizeOfArray];


            // Each path starts at the initial forward rate, and step j consumes one epsilon from
            // ninmanager.
            rt[0] = ft[0];

            double t;
            double dt = 1.0 / freq;
            for (int j = 1; j < sizeOfArray; j++)
            {
                t = Convert.ToDouble(j) / freq;
                double epsilon = ninmanager.GetEpsilon();
                rt[j] = RT(rt, t, dt, j, epsilon);


            }
            return rt;
        }

        private double[] RTCountRandomNums()
        {
            double[] rt = new double[sizeOfArray];

            // Same stepping as the file branch: start at ft[0], one epsilon per grid step.
            rt[0] = ft[0];

            double t;
            double dt = 1.0 / freq;
            for (int j = 1; j < sizeOfArray; j++)
            {
                t = Convert.ToDouble(j) / freq;
                double epsilon = ninmanager.GetEpsilon();
                rt[j] = RT(rt, t, dt, j, epsilon);
            }
            return rt;
        }

        public double[,] YtTCount(List<int> years, int simNumber, double[] rt)
        {
            // Grid of yields Y(t, t + years[i]/outFrequency) for this path: one row per time step,
            // one column per maturity. Cells whose maturity passes T stay 0, and YtTWriter ends a
            // row at its first 0. For example, with T=10, t=8, outFrequency=1 and years {1,5},
            // column 0 holds Y(8,9) and column 1 stays 0.
            double[,] output = new double[sizeOfArray, years.Count];

            for (int j = 0; j < sizeOfArray; j++)
            {
                double t = Convert.ToDouble(j) / freq;


                for (int i = 0; i < years.Count; i++)
                {
                    // This local T shadows the field, so the horizon check below uses this.T.
                    // Because years is sorted, every later column would also pass the horizon.
                    double T = Convert.ToDouble(years[i]) / outFrequency + t;
                    if (T > this.T) { break; }
                    double BtTResult = BtT(t, T);
                    double AtTResult = AtT(t, T, BtTResult);
                    // Convert.ToInt32(t*freq) rounds back to j, which absorbs floating-point error
                    // in t.
                    output[Convert.ToInt32(t * freq), i] = YtT(t, T, AtTResult, BtTResult, rt);
                }
            }



            // Only path 0 writes the full-grid files. Their maturities run from 0 to T at steps of
            // 1/outFrequency, so there are outFrequency*T+1 columns, matching the header that
            // YtTOneSimWriter writes.
            if (simNumber == 0)
            {
                
                int tmax = outFrequency * this.T + 1;
                if (yttOneSim)
                {
                    double[,] ytt = new double[sizeOfArray, tmax];
                    for (int j = 0; j < sizeOfArray; j++)
                    {
                        double t = Convert.ToDouble(j) / freq;


                        for (int i = 0; i < tmax; i++)
                        {
                            double T = Convert.ToDouble(i) / outFrequency;
                            double BtTResult = BtT(t, T);
                            double AtTResult = AtT(t, T, BtTResult);
                            ytt[Convert.ToInt32(t * freq), i] = YtT(t, T, AtTResult, BtTResult, rt);
                        }
                    }

                    // A failed write only raises SimulationFailed; YtTCount still returns this
                    // path's grid.
                    YtTOneSimWriter writer = new YtTOneSimWriter();
                    try
                    {

                        writer.WriteToFile(this.filepath + "_YtTOneSimulation.csv", this.T, this.freq, this.outFrequency, ytt);
                    }
                    catch(Exception)
                    {
                        if (SimulationFailed != null) { SimulationFailed("IO Error: " + filepath + "_YtTOneSimulation.csv"); }
                    }

                    }



                if(pttOneSim)
                {
                    double[,] pts = new double[sizeOfArray, tmax];
                    for (int j = 0; j < sizeOfArray; j++)
                    {
                        double t = Convert.ToDouble(j) / freq;


                        for (int i = 0; i < tmax; i++)
                        {
                            double T = Convert.ToDouble(i) / outFrequency;
                            double BtTResult = BtT(t, T);
                            double AtTResult = AtT(t, T, BtTResult);
                            pts[Convert.ToInt32(t * freq), i] = PtT(t, T, AtTResult, BtTResult, rt);
                        }
                    }

                    YtTOneSimWriter writer2 = new YtTOneSimWriter();
                    try
                    {


                        writer2.WriteToFile(this.filepath + "_PtTOneSimulation.csv", this.T, this.freq, this.outFrequency, pts);
                    }
                    catch (Exception)
                    {
                        if (SimulationFailed != null) { SimulationFailed("IO Error: " + filepath + "_PtTOneSimulation.csv"); }
                    }


                    }


            }

            // Runs for every path, but only the first graphLimit grids to arrive are kept.
            AddGraphData(output);
            return output;
        }

        public void CancelSimulation()
        {
            cancel = true;
        }

        private void AddGraphData(double[,] data)
        {
            lock (graphData)
            {
                if (graphData.Count < graphLimit)
                {
                    graphData.Add(data);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so it can grow while simulations are running.
        /// </summary>
        public List<double[,]> GraphData
        {
            get { return graphData; }
        }

        /// <summary>
        /// Vypocet aproximacie R(t)
        /// </summary>
        /// <param name="rt"></param>
        /// <param name="t"></param>
        /// <param name="dt"></param>
        /// <param name="j"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        private double RT(double[] rt, double t, double dt, int j, double epsilon)
        {
            // One exact step of the rate: r_j = r_{j-1}e^{-a dt} + α(t_j) − α(t_{j-1})e^{-a dt} +
            // noise, where α(t) = f(0,t) + σ²/(2a²)(1−e^{-at})². The values of f come from ft at
            // the same indices, so ft must already be filled.
            double c1 = 1 - Math.Exp(-a * t);
            double c2 = sigma * sigma / (2 * aFreq * aFreq);
            double rt_next = rt[j - 1] * Math.Exp(-aFreq * dt) + ft[j] + c2 * c1 * c1;
            c1 = 1 - Math.Exp(-aFreq * (t - dt));
            rt_next = rt_next - ft[j - 1] * Math.Exp(-a * dt) - c2 * c1 * c1 * Math.Exp(-a * dt);

            // The noise standard deviation is sqrt(σ²/(2a)(1−e^{-2a dt})); for example a=0.1 and
            // dt=1 give about 0.952σ.
            rt_next += (Math.Sqrt(sigma * sigma / (2 * a) * (1 - Math.Exp(-2 * a * dt))) * epsilon);
            return rt_next;
        }

        /// <summary>
        /// Vypocet B(t,T)
        /// </summary>
        /// <param name="t">Cas simulacie t.</param>
        /// <param name="T">Budouci dlzka T.</param>
        /// <returns></returns>
        public double BtT(double t, double T)
        {
            // For example a=0.1 and T−t=5 give (1−e^{-0.5})/0.1 ≈ 3.93. At T=t the result is 0.
            return (1 - Math.Exp(-a * (T - t))) / a;
        }


        /// <summary>
        /// Vypocet A(t,T)
        /// </summary>
        /// <param name="t">Cas simulacie t.</param>
        /// <param name="T">Budouci dlzka T.</param>
        /// <param name="BtTResult">Vysledok funkcie B(t,T).</param>
        /// <returns></returns>
        public double AtT(double t, double T, double BtTResult)
        {
            // Returns ln A rather than A: ln(P(0,T)/P(0,t)) + B·f(0,t) − σ²/(4a)(1−e^{-2at})B².
            // PtT and YtT use it in that log form.
            return Math.Log(PM0(T) / PM0(t))
                + (BtTResult * fM0(t))
                - (((sigma * sigma) / (4 * a))
                * (1 - Math.Exp(-2 * a * t)) * BtTResult * BtTResult);
        }

        /// <summary>
        /// Vypocet P(t,T)
        /// </summary>
        /// <param name="t">Cas simulacie t.</param>
        /// <param name="T">Budouci dlzka T.</param>
        /// <param name="AtTResult"></param>
        /// <param name="BtTResult"></param>
        /// <param name="rt">Pole vypocitanych R(t) pre danu simulaciu.</param>
        /// <returns></returns>
        public double PtT(double t, double T, double AtTResult, double BtTResult, double[] rt)
        {
            // Since AtT is already a logarithm, P = exp(lnA − B·r(t)), with r(t) looked up at grid
            // index t*freq.
            return Math.Exp(AtTResult - BtTResult * rt[Convert.ToInt32(t * freq)]);
        }

        /// <summary>
        /// Vypocet Y(t,T)
        /// </summary>
        /// <param name="t">Cas simulacie t.</param>
        /// <param name="T">Budouci dlzka T meraná v rokoch.</param>
        /// <param name="AtTResult"></param>
        /// <param name="BtTResult"></param>
        /// <param name="rt">Pole vypocitanych R(t) pre danu simulaciu.</param>
        /// <returns></returns>
        public double YtT(double t, double T, double AtTResult, double BtTResult, double[] rt)
        {
            // At T=t the short rate itself is returned, which avoids dividing by zero.
            if (t == T) { return rt[Convert.ToInt32(t * freq)]; }
            // (B·r − lnA)/(T−t) is the continuously compounded yield, and exp(..)−1 turns it into
            // an annually compounded rate; for example 0.05 becomes about 0.0513.
            return Math.Exp((BtTResult / (T - t) * rt[Convert.ToInt32(t * freq)] - AtTResult / (T - t))) - 1;
        }


        /// <summary>
        /// Vracia f^(0,t)
        /// </summary>
        /// <param name="time">Cas simulacie t.</param>
        /// <returns>Hodnota f^(0,t) , vypocitana v 4. kroku algoritmu simulacie.</returns>
        private double fM0(double time)
        {
            // Callers pass only grid times, so rounding time*freq recovers the ft index.
            return ft[Convert.ToInt32(time * freq)];
        }

        /// <summary>
        /// Vracia P^(0,T)
        /// </summary>
        /// <param name="time">Cas simulacie t.</param>
        /// <returns>Hodnota P^(0,t) , vypocitana v 3. kroku algoritmu simulacie.</returns>
        private double PM0(double time)
        {
            // The discount factor at time 0 is 1.
            if (time == 0) { return 1; }
            // Discount factor from the curve's yield: exp(−y(T)·T).
            return Math.Exp(-curve.GetValue(time) * time);
        }
    }
}
