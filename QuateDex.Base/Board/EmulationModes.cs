using System.Runtime.InteropServices;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of the emulations the board runs, one flag byte each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EmulationModes
    {
        public bool Mouse;

        public bool Joystick;

        public bool Fingers;

        public bool InputAxis;

        public bool Acceleration;

        public bool Barometer;
    }
}
