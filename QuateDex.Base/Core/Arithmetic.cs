/*
 * Floating-point helpers: tolerance comparisons as extension methods on double and float, and
 * Reduce, which wraps a value into a half-open range by removing whole multiples of the range
 * width.
 */
using System;

namespace QuateDex.Base.Core
{
    public static class Arithmetic
	{
        public static int NotFoundIndex = int.MaxValue;
	    public static bool IsEqual(this double value, double another, double threshold) { return Math.Abs(value - another) <= threshold; }
	    /// <summary>
	    /// double.Epsilon is the smallest positive double, so this holds only for a difference of
	    /// zero or that single subnormal step.
	    /// </summary>
	    public static bool IsApproximatelyEqual(this double value, double another) { return value.IsEqual(another, double.Epsilon); }
	    public static bool IsEqual(this float value, float another, float threshold) { return Math.Abs(value - another) <= threshold; }
	    public static bool IsApproximatelyEqual(this float value, float another) { return value.IsEqual(another, float.Epsilon); }

	    /// <summary>
	    /// Wraps value into [min, max): Reduce(370, 0, 360) = 10 and Reduce(190, -180, 180) = -170.
	    /// min must differ from max.
	    /// </summary>
	    public static float Reduce(float value, float min, float max)
	    {
	        var offset = value - min;
	        var range = max - min;
	        return (offset - range * (float)Math.Floor(offset / range)) + min;
	    }

        /// <summary>
        /// Double counterpart of the float Reduce; Reduce(-10, 0, 360): offset -10, Floor(-10/360)
        /// = -1, so -10 + 360 = 350.
        /// </summary>
        public static  double Reduce(double value, double min, double max)
        {
            var offset = value - min;
            var range = max - min;
            return (offset - range * Math.Floor(offset / range)) + min;
        }
   }
}
