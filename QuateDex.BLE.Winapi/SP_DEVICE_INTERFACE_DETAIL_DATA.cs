using System;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Native layout is a size followed by the null-terminated device path. DevicePath stands for
    /// its first character only, so buffers are sized by SetupDiGetDeviceInterfaceDetail.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        public int Size;
        public char DevicePath;

        /// <summary>
        /// The value SetupAPI expects in Size: the header with one character, padded to 8 bytes
        /// on 64-bit.
        /// </summary>
        public static int FixedSize = IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize;
        public static IntPtr DevicePathOffset = Marshal.OffsetOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA), "DevicePath");
    }
}
