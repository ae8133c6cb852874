/*
 * Defines the three rotation axes (Pitch, Yaw, Roll) of a board and turns an orientation
 * quaternion into a signed angle about one of them. GetInputAxes builds each axis from the board's
 * mounting orientation and position: a real-world direction, a video URI and an offset, always
 * with Twist mode. ProjectValue picks the Euler or twist method from Mode and adds Offset to the
 * raw angle in radians. ProjectTrigger and UnprojectTrigger shift a trigger's range by the same
 * offset converted to degrees, so applying one after the other restores the original range.
 */
using System;
using System.Collections.Generic;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;

namespace DradeTra.Model.SensorAxes
{
    public struct InputAxis
    {
        // Display value
        public String Title { get; set; }

        // Real World representation of the axis.
        public Vector3f RealAxis { get; set; }

        // Media to display when tracking.
        public Uri MediaUri { get; set; }

        // Value to add to the axis value
        // during the calculation.
        public float Offset { get; set; }

        public AxisMode Mode { get; set; }

        /// <summary>
        /// A direction component at or beyond ±0.99 counts as lying along that basis axis.
        /// </summary>
        private static readonly float threshold = 0.99f;

        public void ProjectTrigger(ref KeyTrigger trigger)
        {
            // Offset is in radians while trigger limits are in degrees. With Offset -π/2 this
            // gives -90, so a 10..40 range becomes -80..-50.
            float offset = ((float)(Offset * 180.0f / Math.PI));
            trigger.MinValue += offset;
            trigger.MaxValue += offset;
        }

        public void UnprojectTrigger(ref KeyTrigger trigger)
        {
            // Subtracts exactly what ProjectTrigger added, turning -80..-50 back into 10..40.
            // Passing by ref changes the caller's variable.
            float offset = ((float)(Offset * 180.0f / Math.PI));
            trigger.MinValue -= offset;
            trigger.MaxValue -= offset;
        }

        // Comparision with offset.
        public float ProjectValue(Quaternionf quaternion)
        {
            float rawValue = 0;
            switch (Mode)
            {
                case AxisMode.Euler:
                    rawValue = ProjectEulerValue(quaternion);
                    break;
                case AxisMode.Twist:
                    rawValue = ProjectTwistValue(quaternion);
                    break;
                default:
                    // Any Mode other than Euler or Twist throws; GetAxis always sets Twist.
                    throw new ArgumentOutOfRangeException("Mode");
                
            }

            // The sum is not wrapped again, so it can leave -π..π. For example, a raw value of
            // -3.0 with Offset -π/2 returns about -4.57, and a raw value of 0.3 returns about
            // -1.27.
            return Offset + rawValue;
        }

        private Vector3f ExpandRange(Vector3f euler)
        {
            Console.WriteLine("Euler" + euler);
            return euler;

        }

        /// <summary>
        /// Checks X, then Y, then Z, and the first component within the threshold wins. A negative
        /// direction negates the matching Euler angle, so RealAxis (0, -1, 0) returns -euler.Y. A
        /// direction that is not near any basis axis yields 0.
        /// </summary>
        private float ProjectEulerValue(Quaternionf quaternion)
        {
            var eulerAngles = quaternion.ToEuler();

            if (RealAxis.X >= threshold)
            {
                return eulerAngles.X;
            }

            if (RealAxis.X <= -threshold)
            {
                return -eulerAngles.X;
            }

            if (RealAxis.Y >= threshold)
            {
                return eulerAngles.Y;
            }

            if (RealAxis.Y <= -threshold)
            {
                return -eulerAngles.Y;
            }

            if (RealAxis.Z >= threshold)
            {
                return eulerAngles.Z;
            }

            if (RealAxis.Z <= -threshold)
            {
                return -eulerAngles.Z;
            }


            return 0.0f;
        }

        /// <summary>
        /// Splits the quaternion against RealAxis into swing and twist parts and reads the angle of
        /// the twist part. That angle is then passed to Arithmetic.Reduce with bounds -π and π.
        /// Only the angle is used.
        /// </summary>
        private float ProjectTwistValue(Quaternionf quaternion)
        {
            Quaternionf swing, twist;
            quaternion.Decompose(RealAxis, out swing, out twist);

            Vector3f twistAxis;
            float twistAngle;
            twist.Decompose(out twistAxis, out twistAngle);

            return Arithmetic.Reduce(twistAngle, -(float)Math.PI, (float)Math.PI);
        }
    }

    public static class InputAxisExtensions
    {
        public static IReadOnlyList<InputAxis> GetInputAxes(this BoardItem board)
        {
            // As with the acceleration axes, array position equals axis index: Pitch, then Yaw,
            // then Roll.
            return new[] {GetAxis(0, board), GetAxis(1, board), GetAxis(2, board)};
        }

        /// <summary>
        /// Mode is fixed to Twist here, so ProjectEulerValue runs only if a caller changes Mode
        /// afterwards.
        /// </summary>
        private static InputAxis GetAxis(int axisIndex, BoardItem board)
            => new InputAxis {
                Title = AxisTitle(axisIndex),
                RealAxis = RealAxis(axisIndex, board),
                MediaUri = MediaUri(axisIndex, board),
                Offset = Offset(axisIndex, board),
                Mode = AxisMode.Twist};

        private static String AxisTitle(int axisIndex)
        {
            switch(axisIndex)
            {
                case 0: return "Pitch";
                case 1: return "Yaw";
                case 2: return "Roll";
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Both orientations give the same directions: Pitch along +X, Yaw along -Y and Roll along
        /// -Z. Only the media and the offset depend on orientation.
        /// </summary>
        private static Vector3f RealAxis(int axisIndex, BoardItem board)
        {
            switch (board.UserInfo.Orientation)
            {
                case PlateOrientation.RalbeRelCeil:
                {
                    switch(axisIndex)
                    {
                        case 0: return new Vector3f(1, 0, 0);
                        case 1: return new Vector3f(0, -1, 0);
                        case 2: return new Vector3f(0, 0, -1);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                case PlateOrientation.RalbeRelWall:
                {
                    switch(axisIndex)
                    {
                        case 0: return new Vector3f(1, 0, 0);
                        case 1: return new Vector3f(0, -1, 0);
                        case 2: return new Vector3f(0, 0, -1);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Pitch and yaw videos differ between ceiling and wall mounts, while Roll uses one file
        /// for both.
        /// </summary>
        private static Uri MediaUri(int axisIndex, BoardItem board)
        {
            switch(board.UserInfo.Orientation)
            {
                case PlateOrientation.RalbeRelCeil:
                {
                    switch(axisIndex)
                    {
                        case 0: return UrlManager.GetVideoUri("horizontalPitch.mp4");
                        case 1: return UrlManager.GetVideoUri("horizontalYaw.mp4");
                        case 2: return UrlManager.GetVideoUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                case PlateOrientation.RalbeRelWall:
                {
                    switch(axisIndex)
                    {
                        case 0: return UrlManager.GetVideoUri("verticalPitch.mp4");
                        case 1: return UrlManager.GetVideoUri("verticalYaw.mp4");
                        case 2: return UrlManager.GetVideoUri("Roll.mp4");
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Only Roll in RalbeRelWall gets -π/2, which is -90 once converted by ProjectTrigger; any
        /// other position throws there.
        /// </summary>
        private static float Offset(int axisIndex, BoardItem board)
        {
            switch(board.UserInfo.Orientation)
            {
                case PlateOrientation.RalbeRelCeil:
                {
                    // On a ceiling mount the index is not checked, so every axis, including an
                    // out-of-range index, gets zero.
                    return 0.0f;
                }
                case PlateOrientation.RalbeRelWall:
                {
                    switch (axisIndex)
                    {
                        case 0: return 0.0f;
                        case 1: return 0.0f;
                        case 2:
                        {
                            // The glove and sensor branches return the same value.
                            switch(board.UserInfo.Position)
                            {
                                case BoardBodyPosition.LeftGlove:
                                case BoardBodyPosition.RightGlove:
                                    return -(float)Math.PI / 2.0f;
                                case BoardBodyPosition.LeftSensor:
                                case BoardBodyPosition.RightSensor:
                                    return -(float)Math.PI / 2.0f;
                                default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
