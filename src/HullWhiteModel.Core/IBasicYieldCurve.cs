/*
 * Contract for a curve that takes a configuration first and then returns two values at time t.
 */
namespace HullWhiteModel
{
    public interface IBasicYieldCurve
    {

        void SetConfiguration(HullWhiteModel.Configuration.IConfiguration config);
        double GetValue(double t);
        double GetFT(double t);
    }
}
