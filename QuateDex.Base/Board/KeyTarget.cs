/*
 * Byte-backed key targets: Mouse, Keyboard, Joystick and Control, numbered zero to three.
 */
namespace QuateDex.Base.Board
{
    public enum KeyTarget : byte
    {
        Mouse = 0,
        Keyboard = 1,
        Joystick = 2,
        Control = 3,
    };
}
