/*
 * Streams per-path yield grids into one CSV file in batches. The constructor creates the file and
 * writes a header of n, t and one T−t column per entry of years. AddToBuffer may be called from
 * several threads; it queues grids under a lock and flushes once the queued cells pass a fixed
 * threshold. ClearBuffer writes what is left, and Close then releases the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace HullWhiteModel
{
    class YtTWriter
    {

        /// <summary>
        /// Flush threshold in cells. For example, with 121×3 = 363 cells per grid, the first flush
        /// happens when the 3444th grid is queued.
        /// </summary>
        private const double bufferSizeInCells = 1.25 * 1000 * 1000;

        private int arraySize;

        private FileStream stream;
        private StreamWriter writer;

        private char separator;

        private int frequency;
        private int outFrequency;

        private List<int> years;

        private List<double[,]> buffer = new List<double[,]>();


        /// <summary>
        /// Value for the n column. It starts at 1 and increases for each grid written, so it
        /// follows write order, not the caller's path index.
        /// </summary>
        int count = 1;
        public YtTWriter(string filename, int totalSizeOfArray, List<int> years, int frequency, int outFrequency)
        {

            arraySize = totalSizeOfArray;
            this.frequency = frequency;

            stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);

            writer = new StreamWriter(stream);


            this.years = years;

            if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
            {
                separator = ';';
            }
            else
            {
                separator = ',';
            }

            this.outFrequency = outFrequency;

            WriteHeader();

        }

        private void WriteHeader()
        {


            StringBuilder header = new StringBuilder();
            header.Append("n");
            header.Append(separator);
            header.Append("t");


            foreach (int i in years)
            {
                header.Append(separator);
                header.Append("T-t=" + i + FrequencyLabel.GetFrequencyLabel(outFrequency));
            }

            writer.WriteLine(header.ToString());


        }



        public void AddToBuffer(double[,] output)
        {
            lock (buffer)
            {
                buffer.Add(output);
                // The product compares total queued cells against the threshold; arraySize is the
                // cell count of one grid.
                if (buffer.Count * arraySize > bufferSizeInCells)
                {
                    WriteToFile();
                }
            }
        }

        /// <summary>
        /// Callers hold the buffer lock, so no grid can be added while the queue is being written
        /// and cleared.
        /// </summary>
        private void WriteToFile()
        {
            foreach (var array in buffer)
            {

                for (int i = 0; i < array.GetLength(0); i++)
                {
                    double t = Convert.ToDouble(i) / (frequency);

                    StringBuilder line = new StringBuilder(2000);
                    line.Append(count);
                    line.Append(separator);
                    line.Append(t);


                    for (int j = 0; j < array.GetLength(1); j++)
                    {

                        // Simulation leaves maturities past the horizon as 0 at the end of a row,
                        // so the first 0 ends the row and later rows get shorter.
                        if (array[i, j] == 0)
                            break;
                        line.Append(separator);
                        line.Append(array[i, j]);
                    }


                    writer.WriteLine(line.ToString());

                }
                count++;
            }
            buffer.Clear();
            GC.Collect();

        }


        public void ClearBuffer()
        {
            lock (buffer)
            {
                WriteToFile();
            }
        }


        /// <summary>
        /// Call after ClearBuffer; without Close, buffered text may never reach the file.
        /// </summary>
        public void Close()
        {
            writer.Close();
            stream.Close();
        }



    }
}
