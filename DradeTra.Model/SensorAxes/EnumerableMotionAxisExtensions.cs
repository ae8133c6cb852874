/*
 * Scans motion axes for the first one with the same mode as a motion link whose direction is
 * parallel or opposite to the link's axis, and returns it with a flag telling whether it points
 * the opposite way.
 */
using System.Collections.Generic;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace DradeTra.Model.SensorAxes
{
    public static class EnumerableMotionAxisExtensions
    {
        public static (MotionAxis, bool)? GetFittingInversionMotionAxis(this IEnumerable<MotionAxis> motionAxes, MotionLink motionLink)
        {
            foreach (var axis in motionAxes)
            {
                if (motionLink.AxisMode != axis.Mode) continue;               
                var dot = Vector3f.Dot(axis.RealAxis, motionLink.RealAxis);
                // For unit axes the dot product is near 1 when they point the same way and near -1
                // when opposite; the 0.05 tolerance absorbs rounding. Example: axis (0,-1,0)
                // against link (0,1,0) gives -1, so inversion is true.
                if (Arithmetic.IsEqual(dot, 1, 0.05))
                {
                    return (axis, false);
                }
                else if (Arithmetic.IsEqual(dot, -1, 0.05))
                {
                    return (axis, true);
                }
                
            }

            // Null when nothing qualifies, including an empty sequence.
            return null;
        }
    }
}
