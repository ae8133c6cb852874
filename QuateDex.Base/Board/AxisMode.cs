/*
 * Byte-backed axis modes with explicit values zero through three, used by InputAxisLink.
 */
namespace QuateDex.Base.Board
{
    public enum AxisMode : byte
    {
        Projection = 0,
        Circular = 1,
        Euler = 2,
        Twist = 3
    }
}
