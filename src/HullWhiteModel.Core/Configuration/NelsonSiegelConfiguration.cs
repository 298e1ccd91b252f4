/*
 * Extends the base parameter set with beta0, beta1, beta2 and gamma, stored without validation,
 * while a, sigma, T and freq go to the base constructor unchecked.
 */
namespace HullWhiteModel.Configuration
{
    public class NelsonSiegelConfiguration : IConfiguration
    {
        double beta0;
        double beta1;
        double beta2;
        double gamma;

        public NelsonSiegelConfiguration(double beta0, double beta1, double beta2, double gamma, double a, double sigma, byte T, byte freq) : base(a, sigma, T, freq)
        {
            Beta0 = beta0;
            Beta1 = beta1;
            Beta2 = beta2;
            Gamma = gamma;
        }

        /// <summary>
        /// Leaves every parameter at 0, including T and Frequency, values that their setters would
        /// reject.
        /// </summary>
        public NelsonSiegelConfiguration() { }

        #region Properties

        public double Beta0
        {
            get { return beta0; }
            set { beta0 = value; }
        }

        public double Beta1
        {
            get { return beta1; }
            set { beta1 = value; }
        }

        public double Beta2
        {
            get { return beta2; }
            set { beta2 = value; }
        }

        public double Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }

        #endregion
    }
}
