/*
 * Checks how RandomNumbersParser reads numbers from a text file: exponent notation, quoted values,
 * comma decimal marks with semicolon separators, negative values, errors on empty and missing
 * files, and that reading in blocks gives the same numbers as reading the whole file. Each test
 * instance works in its own temporary folder, which Dispose deletes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using HullWhiteModel.CSV;
using Xunit;

namespace HullWhiteModel.Tests
{
    public class RandomNumbersParserTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("hw-numbers-").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static double[] Read(string path, int count, bool loadEntireFile = true)
        {
            var parser = new RandomNumbersParser(path, loadEntireFile);
            // Asks for exactly count numbers, which may be more than the file holds.
            double[] numbers = Enumerable.Range(0, count).Select(i => parser.GetNextNumber()).ToArray();
            parser.Close();
            return numbers;
        }

        [Fact]
        public void ReadsEachFileFormatAndWrapsToTheFirstNumber()
        {
            // The file holds two numbers, so the third request wraps back to the first, 0.15.
            Assert.Equal(new[] { 0.15, 0.25, 0.15 }, Read(Write("exponent.csv", "1.5e-1,2.5E-1"), 3));
            Assert.Equal(new[] { 0.5, 0.25 }, Read(Write("quoted.csv", "\"0.5\",\"0.25\""), 2));

            CultureInfo previous = CultureInfo.CurrentCulture;
            // This culture writes decimals with a comma, so "0,5;0,25" reads as 0.5 and 0.25 with
            // the semicolon as separator.
            CultureInfo.CurrentCulture = new CultureInfo("sk-SK");
            try
            {
                Assert.Equal(new[] { 0.5, 0.25 }, Read(Write("comma.csv", "0,5;0,25"), 2));
                // Dot decimals and comma separators are still read correctly while that culture is
                // current.
                Assert.Equal(new[] { -0.5, -1.25 }, Read(Write("negative.csv", "-0.5,-1.25,"), 2));
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                // Under the invariant culture the same comma text still gives 0.5 and 0.25, so
                // this format does not depend on the current culture.
                Assert.Equal(new[] { 0.5, 0.25 }, Read(Write("comma.csv", "0,5;0,25"), 2));
            }
            finally
            {
                // Restoring in finally keeps a failed assertion from leaving the culture changed
                // for other tests.
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void RefusesEmptyAndMissingFiles()
        {
            Assert.Throws<InvalidDataException>(() => new RandomNumbersParser(Write("empty.csv", ""), true));
            Assert.Throws<FileNotFoundException>(() => new RandomNumbersParser(Path.Combine(folder, "absent.csv"), true));
        }

        [Fact]
        public void LargeFileReadInBlocksGivesTheSameNumbersAsReadWhole()
        {
            var random = new Random(5);
            // The fixed seed makes the file the same on every run; 150000 values of 8 characters
            // plus a separator come to about 1.35 MB.
            string[] texts = Enumerable.Range(0, 150000).Select(i => random.NextDouble().ToString("0.000000", CultureInfo.InvariantCulture)).ToArray();
            string path = Write("large.csv", string.Join(",", texts));
            // 1 << 20 is 1048576 bytes, so the file is larger than one megabyte.
            Assert.True(new FileInfo(path).Length >= 1 << 20);

            double[] whole = Read(path, texts.Length);
            Assert.Equal(texts.Select(t => double.Parse(t, CultureInfo.InvariantCulture)), whole);
            // With loadEntireFile false the file is read in blocks, and both the comma-separated
            // and the newline-separated files must give the same sequence.
            Assert.Equal(whole, Read(path, texts.Length, false));
            Assert.Equal(whole, Read(Write("lines.csv", string.Join("\n", texts)), texts.Length, false));
        }
    }
}
