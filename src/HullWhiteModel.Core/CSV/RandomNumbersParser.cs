/*
 * Reads numbers from a delimited text file and hands them out one at a time. The constructor first
 * samples the opening 1000 characters to decide the field separator, the quoting and the decimal
 * mark. It then either parses the whole file into a list or opens a stream and parses it in
 * 1000-character blocks into a queue. Both paths build the same regex from those three flags and
 * run every match through ParseDouble. GetNextNumber serves from whichever store was filled and
 * starts again at the first number after the last, and Close releases the stream only in the
 * streamed mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace HullWhiteModel.CSV
{
    public class RandomNumbersParser
    {
        string filename;
        FileInfo finfo;

        /// <summary>
        /// Set by Analyze: true unless a ';' appears in the first 1000 characters. It picks which
        /// separator the pattern may swallow and which one LoadBlock cuts blocks on.
        /// </summary>
        bool isCommaSeparated; /// ; or ,
        /// <summary>
        /// True only when the file's very first character is a double quote; then a number must be
        /// quoted to match.
        /// </summary>
        bool hasQuotationMarks; /// " \d+(,|.)\d+ "
        /// <summary>
        /// True when any '.' appears in the sample; false means numbers are read with ',' as their
        /// decimal mark.
        /// </summary>
        bool hasDecimalPoint; /// .
        /// <summary>
        /// Preload forces this to true for files under 1 MB, so GetNextNumber and Close then take
        /// the in-memory path.
        /// </summary>
        bool loadEntireFile;

        /// <summary>
        /// Position of the next number in allNumbers; it goes back to 0 after the last one.
        /// </summary>
        int index=0;

        StreamReader reader;
        List<double> allNumbers = new List<double>();
        Queue<double> numbersQueue = new Queue<double>(200);
        /// <summary>
        /// Tail of the previous block, which may hold a cut-off number; it is prefixed to the next
        /// block.
        /// </summary>
        string leftover = "";

        #region patterns

        /// <summary>
        /// Each pattern needs at least one digit after the decimal mark and allows an optional
        /// minus, optional leading digits and an optional exponent, so a plain integer such as 42
        /// never matches.
        /// </summary>
        string rpQuotationMarksDot = "\"-?[0-9]*\\.[0-9]+([eE][-+]?[0-9]+)?\"";
        string rpNonQuotationMarksDot = "-?[0-9]*\\.[0-9]+([eE][-+]?[0-9]+)?";
        string rpQuotationMarksComma = "\"-?[0-9]*,[0-9]+([eE][-+]?[0-9]+)?\"";
        string rpNonQuotationMarksComma = "-?[0-9]*,[0-9]+([eE][-+]?[0-9]+)?";

        #endregion

        /// <summary>
        /// Analyze must run before Preload, because the pattern used for parsing depends on the
        /// flags it sets. A missing path throws FileNotFoundException before any read.
        /// </summary>
        public RandomNumbersParser(string filename, bool loadEntireFile)
        {
            this.filename = filename;
            this.loadEntireFile = loadEntireFile;
            finfo = new FileInfo(filename);
            if (!finfo.Exists)
                throw new FileNotFoundException("Specified file has not been found", filename);
            try
            {
                Analyze();
                Preload();
            }
            catch (IOException ex)
            {
                throw ex;
            }
        }

        private void Preload()
        {
            // 0x1<<20 is 1,048,576; FileInfo.Length counts bytes, while block reads count
            // characters.
            if (loadEntireFile || finfo.Length<0x1<<20 /* < 1MB*/)
            {
                loadEntireFile = true; 
                LoadEntireFile();
            }
            else
            {
                FileStream fs = new FileStream(filename, FileMode.Open);
                reader = new StreamReader(fs);
                LoadBlock();
            }
        }

        private void LoadBlock()
        {
            // prove is loaded file is the last block
            bool isNotLast = true;

            char[] buffer = new char[1000];
            int count = reader.Read(buffer, 0, 1000);
            // A short read marks the last block, and the stream is rewound so that the next
            // LoadBlock starts again at the first character.
            if (count < 1000) { isNotLast = false; reader.BaseStream.Position = 0; }

            StringBuilder sb = new StringBuilder();
            sb.Append(leftover);
            for (int i = 0; i < count; i++)
                sb.Append(buffer[i]);
            
            char separator = ';';
            if (isCommaSeparated) separator = ',';
            
            string input = sb.ToString();
            // When the block has no separator or line end, lastPosition is -1, so the whole text
            // becomes leftover and nothing is parsed this time.
            int lastPosition = input.LastIndexOfAny(new[] { separator, '\n' });
            // Text after the last separator or line end may be a number cut off by the buffer
            // edge, so it is held back and prefixed to the next block.
            if (isNotLast)
                leftover = input.Substring(lastPosition + 1);
            else leftover = "";
            if (isNotLast) input = input.Remove(lastPosition + 1);

            // The separator is optional in the pattern, so in a semicolon file a number matches
            // together with its ';', e.g. "0,25;", and ParseDouble trims it.
            string pattern = GetCorrectPattern();
            MatchCollection matches = Regex.Matches(input, pattern);
            double parsed;
            foreach (Match singleMatch in matches)
            {
                if (singleMatch.Length == 0) continue;
                parsed = ParseDouble(singleMatch.Value);
                numbersQueue.Enqueue(parsed);
            }

        }

        private void LoadEntireFile()
        {
            string fileContent;
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            using (StreamReader sr = new StreamReader(fs))
            {
                fileContent = sr.ReadToEnd();
            }

            string pattern = GetCorrectPattern();
            MatchCollection matches = Regex.Matches(fileContent, pattern);
            // An entire file with no match is rejected here, while LoadBlock accepts an empty
            // block.
            if (matches.Count == 0)
                throw new InvalidDataException("Invalid file format");

            double parsed;
            foreach (Match singleMatch in matches)
            {
                if (singleMatch.Length == 0) continue;
                parsed = ParseDouble(singleMatch.Value);
                allNumbers.Add(parsed);
            }
        }

        private string GetCorrectPattern()
        {
            string ret = "";
            // Worked case: a sample "0,5;0,25" has no leading quote, no '.', and a ';', so this
            // picks the unquoted comma pattern with ";?" appended, matching "0,5;" and "0,25".
            if (hasQuotationMarks && hasDecimalPoint) ret = rpQuotationMarksDot;
            else if (hasQuotationMarks && !hasDecimalPoint) ret = rpQuotationMarksComma;
            else if (!hasQuotationMarks && hasDecimalPoint) ret = rpNonQuotationMarksDot;
            else if (!hasQuotationMarks && !hasDecimalPoint) ret = rpNonQuotationMarksComma;
            /// if is comma separated, , ends with comma for test in regex. else ;
            return ret + (isCommaSeparated ? ",?" : ";?");
        }

        /// <summary>
        /// Turns one regex match into a double: strips quotes and a trailing separator, then
        /// parses.
        /// </summary>
        private double ParseDouble(string p)
        {
            double ret = 0.0;
            if (hasQuotationMarks)
                p = p.Replace("\"", "");
            p = p.TrimEnd(',', ';');
            // TryParse takes the file's decimal mark, whatever the current culture. Text it rejects
            // falls back to a manual split into whole, fractional and exponent parts.
            if (double.TryParse(p, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = hasDecimalPoint ? "." : "," }, out ret))
                return ret;
            else if (hasDecimalPoint && p.Contains('.') || !hasDecimalPoint && p.Contains(','))
            {
                // Manual path, e.g. "-3.25e2" gives the parts "-3", "25" and "2". CalcAlg gives
                // -3, two divisions turn 25 into 0.25, which is subtracted because the text starts
                // with '-' (-3.25), and 10^2 then gives -325. Fewer than two or more than three
                // parts throw InvalidCastException.
                string[] separated = p.Split(new char[] { ',', '.', 'e', 'E' });
                if (separated.Length < 2 || separated.Length > 3)
                    throw new InvalidCastException("Invalid double format");

                ret = CalcAlg(separated[0]);
                double buf = CalcAlg(separated[1]);
                for (int i = 0; i < separated[1].Length; i++)
                    buf /= 10;
                ret += p.StartsWith("-") ? -buf : buf;

                if (separated.Length == 3)
                {
                    double degree = CalcAlg(separated[2]);
                    degree = Math.Pow(10, degree);
                    ret *= degree;
                }
            }
            else ret = CalcAlg(p);

            return ret;
        }

        /// <summary>
        /// Folds digit characters into a long after stripping commas and semicolons; a leading sign
        /// gives the sign of the result.
        /// </summary>
        private long CalcAlg(string input)
        {
            if (input.Contains(',')) input = input.Replace(",", "");
            if (input.Contains(';')) input = input.Replace(";", "");
            long sign = input.StartsWith("-") ? -1 : 1;
            long ret = 0;
            foreach (var c in input.TrimStart('-', '+'))
            {
                ret = (ret * 10) + Convert.ToInt32((c - '0'));
            }
            return sign * ret;
        }

        /// <summary>
        /// Decides the three format flags from the first 1000 characters only, so later content in
        /// another format is not detected. An empty file throws InvalidDataException, and read
        /// failures are wrapped in IOException.
        /// </summary>
        private void Analyze()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                using (StreamReader sr = new StreamReader(fs))
                {
                    char[] buffer = new char[1000];
                    int count = sr.Read(buffer, 0, 1000);
                    for (int i = 0; i < count; i++) sb.Append(buffer[i]);
                }
            }
            catch (IOException ex)
            {
                throw new IOException("Can not access to the random numbers file.", ex);
            }

            if (sb.Length == 0)
                throw new InvalidDataException("Empty file!");
            string file = sb.ToString();

            if (file.Contains(';')) isCommaSeparated = false;
            else isCommaSeparated = true;

            if (file.StartsWith("\"")) hasQuotationMarks = true;
            else hasQuotationMarks = false;

            if (file.Contains('.')) hasDecimalPoint = true;
            else hasDecimalPoint = false;
        }

        /// <summary>
        /// In-memory mode returns numbers in file order and starts again at the first after the
        /// last, so a short file repeats. An empty list throws IndexOutOfRangeException.
        /// </summary>
        public double GetNextNumber()
        {
            if (loadEntireFile)
            {
                if (allNumbers.Count == 0)
                    throw new IndexOutOfRangeException("No numbers in specified file");

                double ret = allNumbers[index];
                if (++index >= allNumbers.Count) index = 0;
                return ret;
            }
            else
            {
                // Refills from the stream when the queue is empty. An empty last block rewinds the
                // file, so one more load starts over at the top.
                if (numbersQueue.Count == 0) LoadBlock();
                if (numbersQueue.Count == 0) LoadBlock();
                // If both loads yield nothing, Dequeue throws InvalidOperationException.
                return numbersQueue.Dequeue();
            }
        }

        /// <summary>
        /// Only the streamed mode holds an open reader; the in-memory mode closed its file after
        /// reading it.
        /// </summary>
        public void Close()
        {
            if (!loadEntireFile)
            {
                reader.BaseStream.Close();
                reader.Close();
            }
        }
    }
}
