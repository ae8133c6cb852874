using System;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// The kinds of finger sensor a calibration runs stages for.
    /// </summary>
    [Flags]
    public enum FingerCalibrationSensor
    {
        Pressure = 1,
        Bending = 2,
    }
}
