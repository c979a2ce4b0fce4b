/*
 * Turns a current value and an end value into a percentage, either linearly or along an
 * exponential curve that rises fast at first and slowly near the end. It can also map that
 * percentage into a slice of a larger 0–100 scale. The long overloads only cast to double and
 * delegate. The four-argument overloads first compute the part percentage with the matching
 * two-argument form, then pass it to CalculateTotalProgress, which validates the slice and scales
 * the part into it. All methods are static and keep no state.
 */
using System;

namespace Ixdalin.Omneo.Helpers
{
    public static class ProgressCalculator
    {
        public static double CalculateProgress(long currentValue, long endValue)
        {
            return CalculateProgress((double)currentValue, (double)endValue);
        }

        public static double CalculateProgress(double currentValue, double endValue)
        {
            // Together the two checks guarantee 0 <= currentValue <= endValue on every path below,
            // so endValue is never negative past this point.
            if (currentValue < 0)
                throw new ArgumentOutOfRangeException("currentValue", "Parameter currentValue should be larger than or equal to 0");

            if (currentValue > endValue)
                throw new ArgumentOutOfRangeException("currentValue", "Parameter currentValue should be less than or equal to parameter endValue");

            // Reached only when both values are 0; returning 100 here avoids a 0 / 0 result of
            // NaN.
            if (endValue == 0)
                return 100;

            // Linear share; for example 25 of 200 gives 2500 / 200 = 12.5.
            return (currentValue * 100) / endValue;
        }

        public static double CalculateProgress(double partStartPercentage, double partTotalPercentage, long currentValue, long endValue)
        {
            return CalculateProgress(partStartPercentage, partTotalPercentage, (double)currentValue, (double)endValue);
        }

        public static double CalculateProgress(double partStartPercentage, double partTotalPercentage, double currentValue, double endValue)
        {
            return CalculateTotalProgress(CalculateProgress(currentValue, endValue), partStartPercentage, partTotalPercentage);
        }

        #region Asymptotic progress

        public static double CalculateAsymptoticProgress(long currentValue, long endValue)
        {
            return CalculateAsymptoticProgress((double)currentValue, (double)endValue);
        }

        public static double CalculateAsymptoticProgress(double currentValue, double endValue)
        {
            if (currentValue < 0)
                throw new ArgumentOutOfRangeException("currentValue", "Parameter currentValue should be larger than or equal to 0");

            if (currentValue > endValue)
                throw new ArgumentOutOfRangeException("currentValue", "Parameter currentValue should be less than or equal to parameter endValue");


            // Equal values skip the curve and report exactly 100.
            double asymtodicProgress = 100;
            if (currentValue < endValue)
            {
                // Here endValue > currentValue >= 0, so the division is by a positive number. The
                // exponent reaches -5 at the end, so halfway gives 100 * (1 - e^-2.5), about 91.8,
                // and just before the end about 99.3, before the jump to 100 on equality.
                double a = 5 / endValue;
                double b = 1 - Math.Exp(-a * currentValue);
                asymtodicProgress = (100 * b);
            }

            return asymtodicProgress;
        }

        public static double CalculateAsymptoticProgress(double partStartPercentage, double partTotalPercentage, long currentValue, long endValue)
        {
            return CalculateAsymptoticProgress(partStartPercentage, partTotalPercentage, (double)currentValue, (double)endValue);
        }

        public static double CalculateAsymptoticProgress(double partStartPercentage, double partTotalPercentage, double currentValue, double endValue)
        {
            return CalculateTotalProgress(CalculateAsymptoticProgress(currentValue, endValue), partStartPercentage, partTotalPercentage);
        }
        #endregion

        private static double CalculateTotalProgress(double partPercentage, double partStartPercentage, double partTotalPercentage)
        {
            if (partStartPercentage < 0 || partStartPercentage > 100)
                throw new ArgumentOutOfRangeException("partStartPercentage", "Parameter partStartPercentage should be a between (and including) 0 and 100");

            if (partTotalPercentage < 0 || partTotalPercentage > 100)
                throw new ArgumentOutOfRangeException("partTotalPercentage", "Parameter partTotalPercentage should be a between (and including) 0 and 100");

            if (partStartPercentage + partTotalPercentage > 100)
                throw new ArgumentException("The sum of parameters partStartPercentage and partTotalPercentage should be less than or equal to 100");

            // Scales the part into its slice; for example a 50% part with start 20 and total 30
            // gives 50 * 0.3 + 20 = 35. The sum check above keeps the result at or below 100 for
            // any part percentage up to 100.
            return (partPercentage * (partTotalPercentage / 100)) + partStartPercentage;
        }
    }
}
