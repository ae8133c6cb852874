/*
 * Builds the mouse axis set for a board: Pitch, Yaw and Roll, each in a different mode, with Pitch
 * as Projection, Yaw as Circular and Roll as Euler. Directions are fixed and do not depend on the
 * board, while the video depends on plate orientation and throws for orientations other than
 * RalbeRelCeil and RalbeRelWall. All helpers switch on the same index, keeping one axis's title,
 * mode, direction and video aligned.
 */
using System;
using System.Collections.Generic;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;

namespace DradeTra.Model.SensorAxes
{
    public static class MouseMotionAxesExtensions
    {        
        public static IReadOnlyList<MotionAxis> GetMouseMotionLinkAxes(this BoardItem board)
        {
            // Element 0 is Pitch, 1 is Yaw and 2 is Roll, matching the index mapping of every
            // helper below.
            return new[] { GetAxis(0,board),GetAxis(1, board), GetAxis(2, board) };
        }

        private static MotionAxis GetAxis(int axisIndex, BoardItem board)
        {
            return new MotionAxis
            {
                Title = AxisTitle(axisIndex),
                Mode = Mode(axisIndex),
                RealAxis = RealAxis(axisIndex),
                MediaUri = MediaUri(axisIndex, board)
                
            };
        }

        private static string AxisTitle(int axisIndex)
        {
            return axisIndex switch
            {
                0 => "Pitch",
                1 => "Yaw",
                2 => "Roll",
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Pitch reads the Y component of the rotated backward vector, Yaw measures the facing
        /// angle around -Y, and Roll reads the Euler Z angle unnegated because its vector is +Z.
        /// </summary>
        private static Vector3f RealAxis(int axisIndex)
        {
            return axisIndex switch
            {
                0 => new Vector3f(0, 1, 0),
                1 => new Vector3f(0, -1, 0),
                2 => new Vector3f(0, 0, 1),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// The mode per index decides which calculation ProjectValue runs for that axis; indices
        /// outside 0 to 2 throw.
        /// </summary>
        private static AxisMode Mode(int axisIndex)
        {
            return axisIndex switch
            {
                0 => AxisMode.Projection,
                1 => AxisMode.Circular,
                2 => AxisMode.Euler,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private static Uri MediaUri(int axisIndex, BoardItem board)
        {
            // The same orientation-to-video mapping as the joystick axes, so both input types show
            // identical clips.
            return board.UserInfo.Orientation switch
            {
                PlateOrientation.RalbeRelCeil=> axisIndex switch
                {
                    0 => UrlManager.GetVideoUri("horizontalPitch.mp4"),
                    1 => UrlManager.GetVideoUri("horizontalYaw.mp4"),
                    2 => UrlManager.GetVideoUri("Roll.mp4"),
                    _ => throw new ArgumentOutOfRangeException()
                },
                PlateOrientation.RalbeRelWall=> axisIndex switch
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
