using System;

namespace QuateDex.Base.Core
{
    public static class Arithmetic
	{
        /// <summary>
        /// Sentinel index meaning "not found".
        /// </summary>
        public static int NotFoundIndex = int.MaxValue;
	    public static bool IsEqual(this double value, double another, double threshold) { return Math.Abs(value - another) <= threshold; }
	    /// <summary>
	    /// The tolerance is the smallest positive double, so only values equal or differing by that
	    /// amount pass.
	    /// </summary>
	    public static bool IsApproximatelyEqual(this double value, double another) { return value.IsEqual(another, double.Epsilon); }
	    public static bool IsEqual(this float value, float another, float threshold) { return Math.Abs(value - another) <= threshold; }
	    public static bool IsApproximatelyEqual(this float value, float another) { return value.IsEqual(another, float.Epsilon); }

	    /// <summary>
	    /// Wraps v into [x, y): Reduce(370, 0, 360) = 10 and Reduce(190, -180, 180) = -170. x must
	    /// differ from y.
	    /// </summary>
	    public static float Reduce(float v, float x, float y)
	    {
	        var a = v - x;
	        var b = y - x;
	        return (a - b * (float)Math.Floor(a / b)) + x;
	    }

        public static  double Reduce(double v, double x, double y)
        {
            var a = v - x;
            var b = y - x;
            return (a - b * Math.Floor(a / b)) + x;
        }
   }
}
