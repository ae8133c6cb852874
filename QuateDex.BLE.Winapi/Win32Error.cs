using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Win32 error codes the native calls report, and the text of the last one.
    /// </summary>
    internal static class Win32Error
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_NO_MORE_ITEMS = 259;
        public const int ERROR_NOT_FOUND = 1168;

        /// <summary>
        /// The code and message of the last Win32 error set by a call declared with SetLastError.
        /// </summary>
        public static string GetLast()
        {
            var code = Marshal.GetLastWin32Error();
            return String.Format("{0} {1}", code, new Win32Exception(code).Message);
        }
    }
}
