/*
 * Computes zero rates and instantaneous forward rates from a Svensson configuration, which
 * SetConfiguration must receive before either method is called.
 */
using System;
using HullWhiteModel.Configuration;

namespace HullWhiteModel
{
    /// <summary>
    /// Svensson curve: Nelson-Siegel with a second hump term using Beta3 and Gamma2.
    /// </summary>
    class Svensson : IBasicYieldCurve
    {
        SvenssonConfiguration configuration;


        public void SetConfiguration(IConfiguration config)
        {
            // A null or wrongly typed argument leaves the field null before the throw, so an
            // earlier configuration is lost too.
            configuration = config as SvenssonConfiguration;
            if (configuration == null)
            {
                throw new ArgumentException();
            }
        }

        public double GetValue(double t)
        {
            if (configuration == null) { throw new NullReferenceException("You have to setup configuration first"); }
            // Same limit at t=0 as Nelson-Siegel; Gamma and Gamma2 must not be 0.
            if (t == 0) { return configuration.Beta0 + configuration.Beta1; }
            // The Beta3 loading tends to 0 as t shrinks, which is why the t=0 limit matches
            // Nelson-Siegel.
            return configuration.Beta0 + (configuration.Beta1 + configuration.Beta2) * ((1 - Math.Exp(-t / configuration.Gamma)) / (t / configuration.Gamma)) - configuration.Beta2 * Math.Exp(-t / configuration.Gamma) + configuration.Beta3 * ((1 - Math.Exp(-t / configuration.Gamma2)) / (t / configuration.Gamma2) - Math.Exp(-t / configuration.Gamma2));
        }

        public double GetFT(double t)
        {
            if (configuration == null) { throw new NullReferenceException("You have to setup configuration first"); }
            // At t=0 every exp is 1 and both t/Gamma factors are 0, giving Beta0 + Beta1, the same
            // as GetValue(0).
            return configuration.Beta0 + configuration.Beta1 * Math.Exp(-t / configuration.Gamma) + configuration.Beta2 * ((t / configuration.Gamma)) * Math.Exp(-t / configuration.Gamma) + configuration.Beta3 * ((t / configuration.Gamma2)) * Math.Exp(-t / configuration.Gamma2);
        }


    }
}
