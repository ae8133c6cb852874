using System;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// The fingers a calibration covers; All is every finger together.
    /// </summary>
    [Flags]
    public enum FingerCalibrationType
    {
        Thumb = 1,
        Index = 2,
        Middle = 4,
        Ringer = 8,
        Pinky = 16,
        All = Thumb | Index | Middle | Ringer | Pinky,
    }
}
