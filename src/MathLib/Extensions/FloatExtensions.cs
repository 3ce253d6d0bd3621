using System;


namespace QUADATO.Harness.MathLib.Extensions
{
    /// <summary>
    /// Comparisons of floats with a tolerance.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        /// True when the two values differ by no more than <paramref name="eps"/>.
        /// </summary>
        public static bool EqualsWithEps(this float value, float other, float eps = 1e-6f)
        {
            return Math.Abs(value - other) <= eps;
        }
    }
}
