/*
 * Supplies epsilon values by feeding draws, from either a Random or a RandomNumbersParser, through
 * NormInvariant. In antithetic mode the passes alternate: a creating pass draws fresh values and
 * records them, and the next pass replays them negated in the same order, e.g. 0.3, -1.2 and then
 * -0.3, 1.2.
 */
using System;
using System.Collections.Generic;
using HullWhiteModel.CSV;

namespace HullWhiteModel
{
    class NINumbersManager
    {

        bool isParser;
        RandomNumbersParser parser;
        Random rnd;
        bool antithetic;
        NormInvariant ni = new NormInvariant();
        bool creating = false;

        Queue<double> epsilonQueue = new Queue<double>();

        public NINumbersManager(Random rnd, bool antithetic)
        {
            this.rnd = rnd;
            this.antithetic = antithetic;
        }

        public NINumbersManager(RandomNumbersParser parser, bool antithetic)
        {
            this.isParser = true;
            this.parser = parser;
            this.antithetic = antithetic;
        }

        /// <summary>
        /// Call this before each pass. creating starts false, so skipping the first call makes the
        /// first antithetic GetEpsilon dequeue from an empty queue. Entering a creating pass while
        /// recorded values remain unreplayed throws.
        /// </summary>
        public void NextIteration()
        {
            creating = !creating;
            if (creating && epsilonQueue.Count != 0)
            {
                throw new Exception();
            }
            
        }

        public double GetEpsilon()
        {
            if (!antithetic)
                return ni.GetNormalInvariant(GetNextNumber());
            else
            {
                if (creating)
                {
                    double ret = ni.GetNormalInvariant(GetNextNumber());
                    epsilonQueue.Enqueue(ret);
                    return ret;
                }
                else return -1 * epsilonQueue.Dequeue();
            }
        }

        private double GetNextNumber()
        {
            if (isParser)
                return parser.GetNextNumber();
            else
                return rnd.NextDouble();
        }
    }
}
