/*
 * Copies a chosen axis's direction and mode into a motion link in place through the ref receiver;
 * when isInverted is true the stored direction is the negated axis.
 */
using QuateDex.Base.Board;

namespace DradeTra.Model.SensorAxes
{
    public static class MotionLinkAxisExtensions
    {
        public static void Update(this ref MotionLink motionLink,  MotionAxis motionAxis, bool isInverted = false)
        {
            motionLink.RealAxis = isInverted ? motionAxis.RealAxis.Negated() : motionAxis.RealAxis;
            motionLink.AxisMode = motionAxis.Mode;
        }
    }
}
