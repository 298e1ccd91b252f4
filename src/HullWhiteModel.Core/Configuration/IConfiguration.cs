/*
 * Holds the a, sigma, T and Frequency parameters that the curve configurations inherit; the class
 * is concrete and can be created directly.
 */
using System;

namespace HullWhiteModel.Configuration
{
    public class IConfiguration
    {
        private const byte TLimit = 100;

        double a;
        double sigma;
        byte t;
        byte freq;


        /// <summary>
        /// Writes the fields directly, so T and freq are not range-checked here; only the property
        /// setters enforce the limits.
        /// </summary>
        public IConfiguration(double a, double sigma, byte T, byte freq)
        {
            this.a = a;
            this.sigma = sigma;
            t = T;
            this.freq = freq;
        }

        public IConfiguration() { }

        public double A
        {
            get { return a; }
            set { a = value; }
        }

        public double Sigma
        {
            get { return sigma; }
            set { sigma = value; }
        }
        
        public byte T
        {
            get { return t; }
            set
            {
                // Allowed range is 1 to TLimit (100); 0 and 101 to 255 throw.
                if (value == 0 || value > TLimit) throw new ArgumentOutOfRangeException("Value", value, string.Format("Provided value is out of allowed range. Allowed range is 1-{0}.", TLimit));
                t = value;
            }
        }

        public byte Frequency
        {
            get { return freq; }
            set
            {
                // Only 1, 2, 4 and 12 pass, the same keys FrequencyLabel maps to letters.
                if ((value != 1) && (value != 2) && (value != 4) && (value != 12)) throw new ArgumentOutOfRangeException("Value", value, "Provided value is not allowed. Allowed values are 1, 2, 4 and 12 only.");
                freq = value;
            }
        }

    }
}
