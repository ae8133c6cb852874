/*
 * Builds the default ExternalSensorAssembly for a board body position. It fills a slot-to-tag
 * dictionary for the left or right hand and hands it to the assembly constructor, which derives
 * the reverse map.
 */
using System.Collections.Generic;
using QuateDex.Base.Board;

namespace QuateDex.Base.Tools
{
    public static class ExternalSensorAssemblyExtensions
    {
        /// <summary>
        /// Default slot wiring per hand. Left positions run pinky to thumb with pressure before
        /// bending; right positions run thumb to pinky with bending before pressure. For example,
        /// slot 0 is tag 8 on the left and tag 1 on the right.
        /// </summary>
        public static ExternalSensorAssembly PreferredSensorAssembly(this BoardBodyPosition position)
        {
            // Stays null for any position other than the four handled ones; the assembly
            // constructor then receives null, and its ToDictionary call throws
            // ArgumentNullException.
            Dictionary<int, int> indexToTagDict = null;

            switch (position)
            {
                // Both left positions share one layout, and both right positions share the other.
                case BoardBodyPosition.LeftSensor:
                case BoardBodyPosition.LeftGlove:
                    {
                        // Tags come from the registered sensors rather than literals, so the
                        // layout follows them; with the current tags this gives 0→8, 1→9, 2→6,
                        // 3→7, 4→4, 5→5, 6→2, 7→3, 8→0, 9→1.
                        indexToTagDict = new Dictionary<int, int>
                        {
                            [0] = ExternalSensor.PinkyPressure.Tag,
                            [1] = ExternalSensor.PinkyBending.Tag,

                            [2] = ExternalSensor.RingPressure.Tag,
                            [3] = ExternalSensor.RingBending.Tag,

                            [4] = ExternalSensor.MiddlePressure.Tag,
                            [5] = ExternalSensor.MiddleBending.Tag,

                            [6] = ExternalSensor.IndexPressure.Tag,
                            [7] = ExternalSensor.IndexBending.Tag,

                            [8] = ExternalSensor.ThumbPressure.Tag,
                            [9] = ExternalSensor.ThumbBending.Tag
                        };

                        break;
                    }
                case BoardBodyPosition.RightSensor:
                case BoardBodyPosition.RightGlove:
                {
                        // With the current tags this swaps each even/odd pair: 0→1, 1→0, 2→3, 3→2,
                        // up to 8→9, 9→8.
                        indexToTagDict = new Dictionary<int, int>
                        {
                            [0] = ExternalSensor.ThumbBending.Tag,
                            [1] = ExternalSensor.ThumbPressure.Tag,

                            [2] = ExternalSensor.IndexBending.Tag,
                            [3] = ExternalSensor.IndexPressure.Tag,

                            [4] = ExternalSensor.MiddleBending.Tag,
                            [5] = ExternalSensor.MiddlePressure.Tag,

                            [6] = ExternalSensor.RingBending.Tag,
                            [7] = ExternalSensor.RingPressure.Tag,

                            [8] = ExternalSensor.PinkyBending.Tag,
                            [9] = ExternalSensor.PinkyPressure.Tag
                        };

                        break;
                    }
            }


            // Each call builds a fresh dictionary and assembly, so a caller may Pair or Remove on
            // the result without affecting anyone else's.
            return new ExternalSensorAssembly(indexToTagDict);
        }
    }
}
