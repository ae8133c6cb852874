using System.Runtime.InteropServices;
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of one accelerometer axis: whether it is polled and its direction.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AccelAxisInfo
    {
        public bool IsEnabled;

        public Vector3f RealAxis;
    }
}
