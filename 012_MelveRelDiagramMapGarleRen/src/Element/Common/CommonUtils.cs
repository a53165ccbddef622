/*
 * Small numeric helpers: a params-based maximum for double and int, and a conditional increment
 * for doubles.
 */
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class CommonUtils
    {
        /// <summary>
        /// Returns the largest of a and values: 3.0.Max(7, 5) gives 7. With no values, a is
        /// returned.
        /// </summary>
        public static double Max(this double a, params double[] values)
        {
            var result = a;
            if (values.IsNotEmpty())
            {
                foreach (var item in values)
                {
                    if (result < item) result = item;
                }
            }
            return result;
        }

        public static int Max(this int a, params int[] values)
        {
            var result = a;
            if (values.IsNotEmpty())
            {
                foreach (var item in values)
                {
                    if (result < item) result = item;
                }
            }
            return result;
        }


        /// <summary>
        /// Adds increment only when it is positive, unless mustGreaterThanZero is false. For
        /// example, 10.0 with -2 stays 10, or becomes 8 when the flag is false.
        /// </summary>
        public static double IncreaseIfGreaterThanZero(this double value, int increment, bool mustGreaterThanZero = true)
        {
            if (increment > 0 || !mustGreaterThanZero) return value + increment;
            else return value;
        }
    }
}
