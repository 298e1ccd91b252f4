/*
 * Adds beta3 and gamma2 to the four NelsonSiegelConfiguration curve parameters. The constructor
 * passes the other eight arguments up the chain and stores the two new values directly, without
 * checks.
 */
namespace HullWhiteModel.Configuration
{
    public class SvenssonConfiguration : NelsonSiegelConfiguration
    {
        double beta3;
        double gamma2;

        public SvenssonConfiguration(double beta0, double beta1, double beta2, double beta3, double gamma, double gamma2, double a, double sigma, byte T, byte freq)
            : base(beta0, beta1, beta2, gamma, a, sigma, T, freq)
        {
            this.beta3 = beta3;
            this.gamma2 = gamma2;
        }

        public SvenssonConfiguration() { }

        #region Properties

        public double Gamma2
        {
            get { return gamma2; }
            set { gamma2 = value; }
        }

        public double Beta3
        {
            get { return beta3; }
            set { beta3 = value; }
        }

        #endregion
    }
}
