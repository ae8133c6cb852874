/*
 * Maps each of the four scan modes to a scan duration in milliseconds.
 */
using System;
using QuateDex.BLE;

namespace QuateDex.BLE.Winapi
{
    internal static class BleScanTypeExtension
    {
        /// <summary>
        /// Returns milliseconds, from LowLatency at 20000 down to Background at 5000.
        /// </summary>
        public static int ScanTime(this BleScanType value)
        {
            switch (value)
            {
                case BleScanType.LowLatency:
                    return 20 * 1000;
                case BleScanType.Balanced:
                    return 15 * 1000;
                case BleScanType.LowPowered:
                    return 10 * 1000;
                case BleScanType.Background:
                    return 5 * 1000;
            }
            // Reached for any value outside the four named cases, such as an integer cast to
            // BleScanType.
            throw new ArgumentOutOfRangeException(nameof(value));
        }
    }
}
