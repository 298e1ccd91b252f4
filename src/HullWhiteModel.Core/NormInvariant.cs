/*
 * Converts a probability p into a value through one of three rational functions, chosen by whether
 * p lies below P_LOW, between P_LOW and P_HIGH, or above P_HIGH. The upper-tail formula is the
 * negated lower-tail formula applied to 1 - p, and the central one is odd in p - 0.5, so the
 * results for p and 1 - p are negatives of each other.
 */
using System;

namespace HullWhiteModel
{
    class NormInvariant
    {
        /// <summary>
        /// Scratch values shared by every call; x keeps the last result.
        /// </summary>
        double q, k, x;

        readonly double A1, A2, A3, A4, A5, A6;
        readonly double B1, B2, B3, B4, B5;
        readonly double C1, C2, C3, C4, C5, C6;
        readonly double D1, D2, D3, D4;
        readonly double P_LOW, P_HIGH;

        public NormInvariant()
        {
            A1 = -39.6968302866538;
            A2 = 220.946098424521;
            A3 = -275.928510446969;
            A4 = 138.357751867269;
            A5 = -30.6647980661472;
            A6 = 2.50662827745924;
            B1 = -54.4760987982241;
            B2 = 161.585836858041;
            B3 = -155.698979859887;
            B4 = 66.8013118877197;
            B5 = -13.2806815528857;
            C1 = -0.00778489400243029;
            C2 = -0.322396458041136;
            C3 = -2.40075827716184;
            C4 = -2.54973253934373;
            C5 = 4.37466414146497;
            C6 = 2.93816398269878;
            D1 = 0.00778469570904146;
            D2 = 0.32246712907004;
            D3 = 2.445134137143;
            D4 = 3.75440866190742;
            P_LOW = 0.02425;
            P_HIGH = 1 - P_LOW;
        }

        public double GetNormalInvariant(double p)
        {
            // A p of 0, 1, NaN or anything outside (0,1) takes no branch, so the previous call's x
            // is returned, or 0 before any call.
            if ((p > 0.0) && (p < P_LOW))
            {
                q = Math.Sqrt(-2 * Math.Log(p));
                x = ((((C1 * q + C2) * q + C3) * q + C4) * q + C5) * q + C6;
                x /= ((((D1 * q + D2) * q + D3) * q + D4) * q + 1);

            } else if (p >= P_LOW && p <= P_HIGH) {
                // At p = 0.5, q is 0, so the numerator and the result are 0.
                q = p - 0.5;
                k = q * q;
                x = (((((A1 * k + A2) * k + A3) * k + A4) * k + A5) * k + A6) * q;
                x /= (((((B1 * k + B2) * k + B3) * k + B4) * k + B5) * k + 1);

            } else if ((p > P_HIGH) && (p < 1.0)) {
                q = Math.Sqrt(-2 * Math.Log(1 - p));
                x = -(((((C1 * q + C2) * q + C3) * q + C4) * q + C5) * q + C6) / ((((D1 * q + D2) * q + D3) * q + D4) * q + 1);
            }

            return x;
        }
    }
}
