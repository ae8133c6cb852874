using System.Runtime.InteropServices;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of the orientation filter and inertial sensor settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImuConfig
    {
        public ImuFilterType FilterType;

        public float MadgwickBeta;

        public float MahonyKp;

        public float MahonyKi;

        public float PressureFilterA;

        public float MagneticFilterA;

        /// <summary>
        /// Filter update period in microseconds.
        /// </summary>
        public uint TickTime;

        public AccelerometerScale AccelerometerScale;

        public GyroScale GyroScale;

        public byte AccelerometerDlpfLevel;

        public byte GyroDlpfLevel;

        /// <summary>
        /// Factory settings: Madgwick filter at 100 Hz, 4 g and 2000 degrees per second.
        /// </summary>
        public static readonly ImuConfig Default = new ImuConfig
        {
            FilterType = ImuFilterType.Madgwick,
            MadgwickBeta = 0.1f,
            MahonyKp = 0.5f,
            MahonyKi = 0.0f,
            PressureFilterA = 0.9f,
            MagneticFilterA = 0.9f,
            TickTime = 10000,
            AccelerometerScale = AccelerometerScale.G4,
            GyroScale = GyroScale.DPS2000,
            AccelerometerDlpfLevel = 0,
            GyroDlpfLevel = 0
        };
    }
}
