/*
 * Hands out an Adapter only when the Win32 path applies: the OS is Windows and the process has no
 * package identity. On Windows 7 or earlier, the package check is skipped and the process counts
 * as unpackaged.
 */
using System;
using System.Runtime.InteropServices;

using System.Text;

namespace QuateDex.BLE.Winapi
{
    public sealed class AdapterScanner : IAdapterScanner
    {
        public bool IsSupported =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !IsRunningAsUwp();

        public IAdapter FindAdapter()
        {
            if (IsSupported)
            {
                return new Adapter();
            }

            return null;
        }

        private static bool IsRunningAsUwp()
        {
            if (IsWindows7OrLower)
            {
                return false;
            }

            var length = 0;
            var sb = new StringBuilder(0);
            // The first call passes a zero-capacity buffer so that the API writes the needed
            // length into length; its result is ignored.
            Kernel32.GetCurrentPackageFullName(ref length, sb);

            sb = new StringBuilder(length);
            var result = Kernel32.GetCurrentPackageFullName(ref length, sb);

            // Any result other than no-package, including success, counts as running packaged.
            return result != Kernel32.APPMODEL_ERROR_NO_PACKAGE;
        }

        private static bool IsWindows7OrLower
        {
            get
            {
                var major = Environment.OSVersion.Version.Major;
                var minor = Environment.OSVersion.Version.Minor;
                // For example, Windows 7 reports 6.1, giving 6.1 and true, while 6.2 gives false.
                var version = major + (minor / 10.0);
                return (version <= 6.1) ? true : false;
            }
        }
    }
}
