/*
 * Byte-backed gyroscope range settings, DPS250 through DPS2000, numbered zero to three.
 */
namespace QuateDex.Base.Board
{
    public enum GyroScale : byte
    {
        DPS250 = 0,
        DPS500 = 1,
        DPS1000 = 2,
        DPS2000 = 3
    }
}
