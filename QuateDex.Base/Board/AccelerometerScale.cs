/*
 * Byte-backed accelerometer range settings, G2 through G16, numbered zero to three.
 */
namespace QuateDex.Base.Board
{
    public enum AccelerometerScale : byte
    {
        G2 = 0,
        G4,
        G8,
        G16
    }
}
