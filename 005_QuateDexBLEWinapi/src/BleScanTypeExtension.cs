using System;
using System.Security.Principal;
using QuateDex.BLE;
using QuateDex.BLE.Exceptions;

namespace QuateDex.BLE.Winapi
{
    internal static class BleScanTypeExtension
    {
        /// <summary>
        /// Returns milliseconds, from Fastest at 20000 down to Slow at 5000.
        /// </summary>
        public static int ScanTime(this BleScanType value)
        {
            switch (value)
            {
                case BleScanType.Fastest:
                    return 20 * 1000;
                case BleScanType.Fast:
                    return 15 * 1000;
                case BleScanType.Normal:
                    return 10 * 1000;
                case BleScanType.Slow:
                    return 5 * 1000;
            }
            // Any BleScanType value not listed above ends here and throws.
            throw new ArgumentOutOfRangeException(nameof(value));
        }
    }
}
