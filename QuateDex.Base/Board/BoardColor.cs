using System.Runtime.InteropServices;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of the indicator color, one byte per channel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BoardColor
    {
        public byte R;

        public byte G;

        public byte B;
    }
}
