/*
 * Builds and describes HRESULT codes, including turning positive Win32 error numbers into failure
 * HRESULTs.
 */
namespace QuateDex.BLE.Winapi
{
    internal static class HR
    {
        public const int Ok = 0x0;

        public static int GetHR(uint severity, uint facility, uint code)
        {
            return ((int)severity << 31) | ((int)facility << 16) | (int)code;
        }

        public static int GetWin32HR(ulong x)
        {
            var r = (int)x;
            if (r <= 0)
                return r;

            const int FACILITY_WIN32 = 7;
            // Example: x = 2 gives 0x80070002; zero and already negative values return unchanged.
            return (r & 0x0000FFFF) | (FACILITY_WIN32 << 16) | unchecked((int)0x80000000);
        }

        public static string GetString(int error)
        {
            return System.Runtime.InteropServices.Marshal.GetExceptionForHR(error).Message;
        }
    }
}
