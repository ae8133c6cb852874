/*
 * Describes one selectable motion axis and turns a quaternion orientation into a single value
 * along it. ProjectValue dispatches on Mode: Projection returns the dot product of the rotated
 * backward vector with RealAxis, Circular returns that vector's angle around RealAxis, and Euler
 * returns one Euler angle picked by RealAxis. Circular and Euler results are divided by pi. Title
 * and MediaUri are not used by any projection.
 */
using System;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace DradeTra.Model.SensorAxes
{
    public struct MotionAxis
    {
        public string Title { get; set; }
        public AxisMode Mode { get; set; }
        public Vector3f RealAxis { get; set; }
        public Uri MediaUri { get; set; }
        
        /// <summary>
        /// Any Mode outside the three handled values throws ArgumentOutOfRangeException.
        /// </summary>
        public float ProjectValue(Quaternionf quaternion)
        {
            return Mode switch
            {
                AxisMode.Projection => FindProjectedValue(quaternion),
                AxisMode.Circular => FindCircularValue(quaternion),
                AxisMode.Euler => FindEulerValue(quaternion),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        private float FindProjectedValue(Quaternionf quaternion)
        {
            // Rotating backward (0,0,1) gives the board's facing direction; for a unit RealAxis
            // the result lies in [-1, 1]. Example: with no rotation and RealAxis (0,0,1) the
            // result is 1.
            var backward = new Vector3f(0, 0, 1);
            var towards = quaternion.Rotate(backward);
            return
                Vector3f.Dot(RealAxis, towards);
        }
        private float FindCircularValue(Quaternionf quaternion)
        {
            var backward = new Vector3f(0, 0, 1);
            var towards = quaternion.Rotate(backward);
            
            // Creating surface vector
            Vector3f surfaceVector;
           
            // Builds a vector perpendicular to RealAxis by fixing two coordinates and solving the
            // zero dot product for the third, dividing by the first non-zero component. Example:
            // RealAxis (0,-1,0) skips X and yields (1, 0, 0).
            if (Math.Abs(RealAxis.X) > float.Epsilon)
            {
                surfaceVector = new Vector3f((-RealAxis.Y * 1 - RealAxis.Z * 0) / RealAxis.X, 1, 0);
            }
            else if(Math.Abs( RealAxis.Y) > float.Epsilon)
            {
                surfaceVector = new Vector3f(1, (-RealAxis.X * 1 - RealAxis.Z * 0) / RealAxis.Y, 0);
            }
            else if (Math.Abs(RealAxis.Z) > float.Epsilon)
            {
                surfaceVector = new Vector3f(1, 0, (-RealAxis.X * 1 - RealAxis.Y * 0) / RealAxis.Z);
            }
            else
            {
                surfaceVector = new Vector3f();
            }
            
            // The cross product gives a second perpendicular, so the two span the plane around
            // RealAxis. For RealAxis (0,-1,0) and surface (1,0,0) it is (0,0,-1).
            var basisVector = surfaceVector.Cross(RealAxis);

            var mainFactor = towards.Dot(surfaceVector.Normalized());
            var additionalFactor = towards.Dot(basisVector.Normalized());
            // Atan2 gives the angle in that plane within [-pi, pi], scaled to [-1, 1]. Example: no
            // rotation with RealAxis (0,-1,0) gives main 0 and additional -1, so atan2 is pi and
            // the result is 1.
            return (float) Math.Atan2(mainFactor, additionalFactor)/(float)Math.PI;
            
        }
        private float FindEulerValue(Quaternionf quaternion)
        {
            var quaternionInEulerAngle = quaternion.ToEuler();
            float normValue = 0;
            // Checks run X, Y, then Z, and the first coordinate at or beyond ±0.99 wins; a
            // negative axis flips the angle's sign, and an axis not close to any coordinate yields
            // 0.
            if (RealAxis.X >=0.99f)
            {
                normValue = quaternionInEulerAngle.X;
            }else if ((RealAxis.X <=-0.99f))
            {
                normValue = -quaternionInEulerAngle.X;
            }
            else if (RealAxis.Y >=0.99f)
            {
                normValue = quaternionInEulerAngle.Y;
            }else if ((RealAxis.Y <=-0.99f))
            {
                normValue = -quaternionInEulerAngle.Y;
            }
            else if (RealAxis.Z >=0.99f)
            {
                normValue = quaternionInEulerAngle.Z;
            }else if ((RealAxis.Z <=-0.99f))
            {
                normValue = -quaternionInEulerAngle.Z;
            }
            // Scales the chosen angle by 1/pi, the same scaling the circular mode applies.
            return normValue / (float) Math.PI;
        }
    }
}
