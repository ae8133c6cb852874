/*
 * Builds the joystick axis set for a board: Pitch, Yaw and Roll, all in Euler mode. Each axis's
 * direction and instructional video are chosen from the board's plate orientation, and any
 * orientation other than RalbeRelCeil or RalbeRelWall throws ArgumentOutOfRangeException. Every
 * helper switches on the same index 0 to 2, which is what keeps title, direction and video of one
 * axis together.
 */
using System;
using System.Collections.Generic;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;

namespace DradeTra.Model.SensorAxes
{
    public static class JoystickMotionAxisExtensions
    {        
        public static IReadOnlyList<MotionAxis> GetJoystickMotionLinkAxes(this BoardItem board)
        {
            // The array order fixes the pairing: element 0 is Pitch, 1 is Yaw and 2 is Roll,
            // because each helper maps the index the same way.
            return new[] {GetAxis(0, board), GetAxis(1, board), GetAxis(2, board)};
        }
        /// <summary>
        /// Euler mode makes MotionAxis.ProjectValue read a single Euler angle, chosen and signed by
        /// RealAxis.
        /// </summary>
        private static MotionAxis GetAxis(int axisIndex, BoardItem board)
        {
            return new MotionAxis
            {
                Title = AxisTitle(axisIndex),
                Mode = AxisMode.Euler,
                RealAxis = RealAxis(axisIndex, board),
                MediaUri = MediaUri(axisIndex, board)
            };
        }
        private static string AxisTitle(int axisIndex)
        {
            // Only indices 0 to 2 are valid; anything else throws.
            return axisIndex switch
            {
                0 => "Pitch",
                1 => "Yaw",
                2 => "Roll",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        /// <summary>
        /// Each axis is a unit vector along one coordinate, so the Euler projection can pick the
        /// matching angle and its sign; an orientation other than RalbeRelCeil or RalbeRelWall throws.
        /// </summary>
        private static Vector3f RealAxis(int axisIndex, BoardItem board)
        {
            // In the ceiling orientation Yaw and Roll use negative unit vectors, so FindEulerValue
            // returns the negated Y and Z angles for them while Pitch keeps the X angle's sign.
            return board.UserInfo.Orientation switch
            {
                PlateOrientation.RalbeRelCeil => axisIndex switch
                {
                    0 => new Vector3f(1, 0, 0),
                    1 => new Vector3f(0, -1, 0),
                    2 => new Vector3f(0, 0, -1),
                    _ => throw new ArgumentOutOfRangeException()
                },
                PlateOrientation.RalbeRelWall => axisIndex switch
                {
                    0 => new Vector3f(1, 0, 0),
                    1 => new Vector3f(0, board.Position == BoardBodyPosition.LeftGlove ? -1 : -1, 0),
                    2 => new Vector3f(0, 0, board.Position == BoardBodyPosition.LeftSensor ? -1 : -1),
                    _ => throw new ArgumentOutOfRangeException()
                },
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        private static Uri MediaUri(int axisIndex, BoardItem board)
        {
            // Pitch and Yaw get orientation-specific clips, while Roll uses the same clip in both
            // orientations; unknown orientations or indices throw.
            return board.UserInfo.Orientation switch
            {
                PlateOrientation.RalbeRelCeil => axisIndex switch
                {
                    0 => UrlManager.GetVideoUri("horizontalPitch.mp4"),
                    1 => UrlManager.GetVideoUri("horizontalYaw.mp4"),
                    2 => UrlManager.GetVideoUri("Roll.mp4"),
                    _ => throw new ArgumentOutOfRangeException()
                },
                PlateOrientation.RalbeRelWall => axisIndex switch
                {
                    0 => UrlManager.GetVideoUri("verticalPitch.mp4"),
                    1 => UrlManager.GetVideoUri("verticalYaw.mp4"),
                    2 => UrlManager.GetVideoUri("Roll.mp4"),
                    _ => throw new ArgumentOutOfRangeException()
                },
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
