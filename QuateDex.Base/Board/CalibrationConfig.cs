using System.Runtime.InteropServices;
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of a sensor calibration: a correction matrix and an offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CalibrationConfig
    {
        public Matrix3f Matrix;

        public Vector3f Offset;
    }
}
