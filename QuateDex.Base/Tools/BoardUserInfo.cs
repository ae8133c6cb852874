/*
 * Mutable holder of a board's position, plate orientation and sensor assembly, built either by
 * copying another IBoardUserInfo or from the three values. Equality compares the two enums
 * directly and the assemblies through their own equality.
 */
using System;
using System.Collections.Generic;
using QuateDex.Base.Board;

namespace QuateDex.Base.Tools
{
    public class BoardUserInfo: IBoardUserInfo, IEquatable<IBoardUserInfo>
    {
        public BoardBodyPosition Position { get; set; }
        public PlateOrientation Orientation { get; set; }
        public ExternalSensorAssembly SensorAssembly { get; set; }

        public BoardUserInfo(IBoardUserInfo another)
        {
            // Copies references: the new object shares the same ExternalSensorAssembly instance,
            // so a Pair or Remove on it shows through both.
            Position = another.Position;
            Orientation = another.Orientation;
            SensorAssembly = another.SensorAssembly;
        }

        public BoardUserInfo(
            BoardBodyPosition position, 
            PlateOrientation orientation, 
            ExternalSensorAssembly sensorAssembly)
        {
            Position = position;
            Orientation = orientation;
            SensorAssembly = sensorAssembly;
        }

        public bool Equals(IBoardUserInfo other)
        {
            if (other == null) return false; 
            // EqualityComparer.Default handles a null assembly on either side and otherwise calls
            // the assembly's typed Equals, which compares index-to-tag pairs.
            return this.Orientation == other.Orientation &&
                    this.Position == other.Position &&
                    EqualityComparer<ExternalSensorAssembly>.Default.Equals(this.SensorAssembly, other.SensorAssembly);
        }
    }
}
