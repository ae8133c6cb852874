using System.Runtime.InteropServices;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Row-major 3 by 3 float matrix; Mrc is row r, column c.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Matrix3f
    {
        public float M00;
        public float M01;
        public float M02;
        public float M10;
        public float M11;
        public float M12;
        public float M20;
        public float M21;
        public float M22;
    }
}
