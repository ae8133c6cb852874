/*
 * Named parts of a boards setup, Mouse through ImuConfig, with default numbering from zero.
 */
namespace QuateDex.Base.BoardSetup
{
    public enum BoardsDocComponent
    {
        Mouse,
        Joystick,
        Finger,
        Accel,
        Turn,
        Barometer,
        EmulationModes,
        UserInfo,
        ImuConfig,
    }
}
