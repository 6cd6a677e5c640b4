/*
 * Limits a double to a closed range, callable as an extension method.
 */
using System;

namespace DraviMex.Views
{
    public static class DoubleExtensions
    {
        public static double Clamp(this double self, double min, double max)
        {
            // Raises to min, then caps at max, so 5 in 0..3 gives 3; if min exceeds max, max wins.
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
