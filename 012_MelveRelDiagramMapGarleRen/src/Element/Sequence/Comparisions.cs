/*
 * Builds predicates that test a double against a lower bound, an upper bound, or both, with each
 * bound either inclusive or exclusive as the caller chooses.
 */
using System;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    public static class Comparisions
    {
        /// <summary>
        /// Returns (bottom test, top test), and a value is in range only when both return true; for
        /// example, min 0 excluded and max 10 included give val &gt; 0 and val &lt;= 10, so 0 fails
        /// and 10 passes.
        /// </summary>
        public static Tuple<Func<double, bool>, Func<double, bool>> BuildComparers(double min, bool includeMin, double max, bool includeMax)
        {
            Func<double, bool> opBottom;
            Func<double, bool> opTop;

            if (includeMin && includeMax)
            {
                opBottom = val => val >= min;
                opTop = val => val <= max;
            }
            else if (includeMin)
            {
                opBottom = val => val >= min;
                opTop = val => val < max;
            }
            else if (includeMax)
            {
                opBottom = val => val > min;
                opTop = val => val <= max;
            }
            else
            {
                opBottom = val => val > min;
                opTop = val => val < max;
            }

            return new Tuple<Func<double, bool>, Func<double, bool>>(opBottom, opTop);
        }
        /// <summary>
        /// Single-bound form for a range that is open at the bottom; the lambda captures max, so
        /// the limit is fixed when the predicate is built.
        /// </summary>
        public static Func<double, bool> BuildMaxComparer(double max, bool includeMax)
        {
            if (includeMax)
                return val => val <= max;
            else
                return val => val < max;
        }
        /// <summary>
        /// Single-bound form for a range that is open at the top, mirroring BuildMaxComparer.
        /// </summary>
        public static Func<double, bool> BuildMinComparer(double min, bool includeMin)
        {
            if (includeMin)
                return val => val >= min;
            else
                return val => val > min;
        }
    }
}
