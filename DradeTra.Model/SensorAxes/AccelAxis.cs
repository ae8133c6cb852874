/*
 * Describes a board's three acceleration axes as titled real-world unit vectors chosen by the
 * board's mounting orientation, and measures one axis against a given vector. GetAccelAxes builds
 * the axes in index order 0 to 2, and each index pairs a fixed title with an orientation-dependent
 * direction. ProjectValue calls Project on RealAxis with the argument and returns the length of
 * the result.
 */
using System;
using System.Collections.Generic;
using DradeTra.Model.Entities;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;

namespace DradeTra.Model.SensorAxes
{
    public struct AccelAxis
    {
        // Display value
        public String Title { get; set; }

        // Real World representation of the axis.
        public Vector3f RealAxis { get; set; }

        // Get the length of the projection of the
        // specified axis on the real axis.
        public float ProjectValue(Vector3f axis)
        {
            var projection = RealAxis;
            projection = projection.Project(axis);
            return projection.Length;
        }
    }

    public static class AccelAxisExtensions
    {
        public static IReadOnlyList<AccelAxis> GetAccelAxes(this BoardItem board)
        {
            // The array index matches the axis index, so element 0 is always "Up/Down" and element
            // 2 is always "Forward/Backward".
            return new[] {GetAxis(0, board), GetAxis(1, board), GetAxis(2, board)};
        }

        private static AccelAxis GetAxis(int axisIndex, BoardItem board)
            => new AccelAxis {Title = AxisTitle(axisIndex), RealAxis = RealAxis(axisIndex, board)};

        private static String AxisTitle(int axisIndex)
        {
            switch(axisIndex)
            {
                case 0: return "Up/Down";
                case 1: return "Left/Right";
                case 2: return "Forward/Backward";
            }

            // Reached only for an index outside 0 to 2, which GetAccelAxes never passes.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Only RalbeRelCeil and RalbeRelWall are handled; any other orientation throws.
        /// </summary>
        private static Vector3f RealAxis(int axisIndex, BoardItem board)
        {
            switch(board.UserInfo.Orientation)
            {
                // On a ceiling mount, Up/Down lies along +Y and Left/Right along +X. The wall case
                // swaps these two, while Forward/Backward stays +Z in both.
                case PlateOrientation.RalbeRelCeil:
                {
                    switch(axisIndex)
                    {
                        case 0: return new Vector3f(0, +1, 0);
                        case 1: return new Vector3f(+1, 0, 0);
                        case 2: return new Vector3f(0, 0, +1);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                case PlateOrientation.RalbeRelWall:
                {
                    switch(axisIndex)
                    {
                        case 0: return new Vector3f(+1, 0, 0);
                        case 1: return new Vector3f(0, +1, 0);
                        case 2: return new Vector3f(0, 0, +1);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            throw new ArgumentOutOfRangeException();
        }
    }
}
