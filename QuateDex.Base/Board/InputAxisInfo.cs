using System.Runtime.InteropServices;
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of one input axis: whether it is polled, its mode and its direction.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InputAxisInfo
    {
        public bool IsEnabled;

        public AxisMode Mode;

        public Vector3f RealAxis;
    }
}
