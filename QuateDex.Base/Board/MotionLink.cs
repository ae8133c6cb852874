/*
 * Gives a packed link record value equality over all five fields and a readable text form; it
 * defines no == operator, so compare links with Equals.
 */
using System;
using System.Runtime.InteropServices;
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Maps board motion along RealAxis, in AxisMode, to the emulated axis VirtualAxis, scaled by
    /// Factor; register layout of a mouse or joystick link.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MotionLink : IEquatable<MotionLink>
    {
        public bool IsEnabled;

        public Vector3f RealAxis;

        public byte VirtualAxis;

        public float Factor;

        public AxisMode AxisMode;

        /// <summary>
        /// Unlike default(MotionLink), whose Factor is 0, Empty sets Factor to 1, so a
        /// zero-initialised link does not compare equal to Empty.
        /// </summary>
        public static readonly MotionLink Empty = new MotionLink
        {
            IsEnabled = false,
            RealAxis = Vector3f.Zero,
            VirtualAxis = 0,
            Factor = 1,
            AxisMode = AxisMode.Projection
        };

        public bool Equals(MotionLink other)
        {
            // Factor is compared with float ==, so a NaN Factor makes a link unequal even to
            // itself, while 0 and -0 compare equal.
            return IsEnabled == other.IsEnabled &&
                RealAxis == other.RealAxis &&
                VirtualAxis == other.VirtualAxis &&
                Factor == other.Factor &&
                AxisMode == other.AxisMode;
        }

        public override bool Equals(object obj)
        {
            return obj is MotionLink other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsEnabled, RealAxis, VirtualAxis, Factor, AxisMode);
        }

        public override string ToString()
        {
            return $"(IsEnabled = {IsEnabled}, RealAxis = {RealAxis}, VirtualAxis = {VirtualAxis}, Factor = {Factor}, AxisMode = {AxisMode})";
        }
    }
}
