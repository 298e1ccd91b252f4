/*
 * Turns text such as "1-3,2,5" into a list of distinct integers, here 1, 2, 3, 5. ParseRange first
 * checks the characters with TestText and splits on ',' and ';'. It then expands each from-to part
 * inclusively, adds single numbers, and keeps values in the order they first appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HullWhiteModel
{
    public class RangeParser
    {
        public List<int> ParseRange(string text)
        {
            if (!TestText(text))
                throw new ArgumentException("Invalid range text", "text");

            List<int> retVal = new List<int>();
            // RemoveEmptyEntries drops the empty parts left by a trailing or doubled ';', which
            // TestText lets through.
            string[] split = text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var tmp in split)
            {
                if (tmp.Contains('-'))
                {
                    // range
                    List<int> buf = ProcessRange(tmp);
                    foreach (var x in buf) if (!retVal.Contains(x)) retVal.Add(x);
                }
                else
                {
                    int number = ProcessNumber(tmp);
                    if (!retVal.Contains(number))
                        retVal.Add(number);
                }
            }
            

            return retVal;
        }

        private int ProcessNumber(string input)
        {
            int parsed;
            // TryParse fails, and this throws, for values beyond the int range.
            if (!Int32.TryParse(input, out parsed))
                throw new ArgumentException("Provided string is not a number!", input);
            
            return parsed;
        }

        /// <summary>
        /// A '-' right after ';' passes TestText and reaches here: "1;-2" splits into "1" and "-2",
        /// and "-2" yields the single number 2. A reversed range such as "5-3" yields nothing, and
        /// "1-2-3" throws.
        /// </summary>
        private List<int> ProcessRange(string input)
        {
            List<int> ret = new List<int>();


            string[] buf = input.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (buf.Length > 2) throw new ArgumentException("Wrong simple range format!", input);
            else if (buf.Length == 0) return ret;
            else if (buf.Length == 1)
            {
                ret.Add(ProcessNumber(buf[0]));
                return ret;
            }
            int from = ProcessNumber(buf[0]);
            int to = ProcessNumber(buf[1]);
            for (int i = from; i <= to; i++)
                ret.Add(i);
                       
            return ret;
        }

        /// <summary>
        /// Accepts only digits, '-', ',' and ';'. The text must start with a digit, a digit must
        /// follow every '-' or ',', and the text cannot end right after either. ';' sets no such
        /// demand, so "1;" and "1;;2" pass while "1," and "1,-2" fail.
        /// </summary>
        private bool TestText(string text)
        {
            bool retValue = true;
            if (text.Length == 0) return false;
            bool numberExpected = true;
            foreach (var c in text)
            {
                if (c=='-' || c==',' || c==';' || (c <= '9' && c >= '0'))
                {

                    if (numberExpected)
                    {
                        if (c <= '9' && c >= '0')
                            numberExpected = false;
                        else
                        {
                            retValue = false;
                            break;
                        }
                    }

                    else if (c == '-' || c == ',')  numberExpected = true;
                }
                else
                {
                    retValue = false;
                    break;
                }
            }

            if (numberExpected) retValue = false;
            return retValue;
        }

        public bool TestTextFormat(string text)
        {
            return TestText(text);
        }
    }
}
