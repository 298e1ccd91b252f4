/*
 * Writes one 2-D grid to a CSV file that it creates or overwrites. The file has a header of
 * maturity labels, then one row per simulation time t = i/frequency followed by that row's cells.
 * When the current culture uses ',' as its decimal mark, the separator is ';' so that it does not
 * clash with numbers written in that culture.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace HullWhiteModel
{
    class YtTOneSimWriter
    {

        public void WriteToFile(string filename, int TMax, int frequency, int outFrequency, double[,] array)
        {

            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {

                // The object used to write the data to the stream.
                using (StreamWriter w = new StreamWriter(fs))
                {

                    char separator;
                    if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
                    {
                        separator = ';';
                    }
                    else
                    {
                        separator = ',';
                    }

                    StringBuilder b = new StringBuilder();
                    b.Append("t");
                    // The header has TMax*outFrequency+1 labels, matching the grid width from
                    // Simulation; for example TMax=2 and outFrequency=4 give labels T=0 to T=8,
                    // each followed by the frequency label.
                    for (int i = TMax * outFrequency + 1, j = 0; j < i; j++)
                    {
                        b.Append(separator);
                        
                        b.Append("T=" + j +FrequencyLabel.GetFrequencyLabel( outFrequency));
                    }
                    w.WriteLine(b.ToString());



                    for (int i = 0; i < array.GetLength(0); i++)
                    {
                        double t = Convert.ToDouble(i) / (frequency);

                        StringBuilder line = new StringBuilder();

                        // Both t and the cell values are formatted with the current culture, which
                        // is why the separator choice above matters.
                        line.Append(t);




                        for (int j = 0; j < array.GetLength(1); j++)
                        {
                            line.Append(separator);
                            line.Append(array[i, j]);
                        }


                        w.WriteLine(line.ToString());
                    }




                }
            }

        }




    }
}
