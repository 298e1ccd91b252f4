/*
 * Evaluates the Nelson-Siegel curve from a NelsonSiegelConfiguration. GetValue gives the yield for
 * maturity t and GetFT gives the instantaneous forward rate at t. SetConfiguration must succeed
 * before either getter is called; until then both throw NullReferenceException.
 */
using System;
using HullWhiteModel.Configuration;

namespace HullWhiteModel
{
    public class NelsonSiegel : IBasicYieldCurve
    {
        private NelsonSiegelConfiguration configuration;

        public void SetConfiguration(IConfiguration config)
        {
            // The as-cast yields null for any other configuration type and for null input, so both
            // end in ArgumentException. A failed call also leaves the field null, which drops any
            // earlier configuration.
            configuration = config as NelsonSiegelConfiguration;
            if(configuration == null)
            {
                throw new ArgumentException();
            }
        }


        public double GetValue(double t)
        {
            if (configuration == null) { throw new NullReferenceException("You have to setup configuration first"); }
            // At t=0 the formula is 0/0, so its limit Beta0 + Beta1 is returned instead.
            if (t == 0) { return configuration.Beta0 + configuration.Beta1; }
            return configuration.Beta0 + (configuration.Beta1 + configuration.Beta2) * ((1 - Math.Exp(-t / configuration.Gamma)) / (t / configuration.Gamma)) - configuration.Beta2 * Math.Exp(-t / configuration.Gamma);
        }

        public double GetFT(double t)
        {
            if (configuration == null) { throw new NullReferenceException("You have to setup configuration first"); }
            // At t=0 this reduces to Beta0 + Beta1, the same value GetValue returns there, so no
            // special case is needed.
            return configuration.Beta0 + configuration.Beta1 * Math.Exp(-t / configuration.Gamma) + configuration.Beta2 * ((t / configuration.Gamma))* Math.Exp(-t / configuration.Gamma);
        }



    }
}
