/*
 * Maps frequency 1, 2, 4 or 12 to a one-letter label, and any other value to the same label as 1.
 */
namespace HullWhiteModel
{
    class FrequencyLabel
    {
        public static string GetFrequencyLabel(int frequency)
        {
            if (frequency == 1) return "y";
            if (frequency == 2) return "h";
            if (frequency == 4) return "q";
            if (frequency == 12) return "m";

            return "y";
        }
    }
}
