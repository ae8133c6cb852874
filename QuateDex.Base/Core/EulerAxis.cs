/*
 * Euler angles Pitch, Yaw and Roll, numbered zero to two.
 */
namespace QuateDex.Base.Core
{
    public enum EulerAxis
    {
        Pitch = 0,
        Yaw = 1,
        Roll = 2
    }
}
