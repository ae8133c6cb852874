/*
 * Describes a board's position, plate orientation and sensor assembly, and can be compared for
 * equality.
 */
using System;

namespace QuateDex.Base.Tools
{
    public interface IBoardUserInfo : IEquatable<IBoardUserInfo>
    {
        BoardBodyPosition Position { get; }

        PlateOrientation Orientation { get; }

        ExternalSensorAssembly SensorAssembly { get; }
    }
}
