/*
 * Kinds of board data streams; explicit numbering begins at 3, so the values 0 to 2 have no named
 * member.
 */
namespace QuateDex.Base.Board
{
    public enum BoardStreamType
    {
        TaredQuaternion = 3,
        AbsoluteAltitude = 4,
        LinearAcceleration = 5,
        SensorsState = 6,
        RawAcceleration = 7,
        CalibratedMagnetism = 8,
        GyroRate = 9,
        TaredAltitude = 10,
        Pressure = 11,
        RawMagnetism = 12,
        ScrollSpeed = 13,
        Velocity = 14,
        AccelerationSums = 15,
    }
}
