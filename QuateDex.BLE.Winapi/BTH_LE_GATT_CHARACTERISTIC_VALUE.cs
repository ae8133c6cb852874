/*
 * Managed mirror of the native characteristic value header, with cached field offsets for reading
 * and writing variable-length buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct BTH_LE_GATT_CHARACTERISTIC_VALUE
    {
        public uint DataSize;
        /// <summary>
        /// Only the first payload byte; longer payloads continue past the struct in unmanaged
        /// memory, located through DataOffset.
        /// </summary>
        public byte Data;

        public static IntPtr DataOffset = Marshal.OffsetOf(typeof(BTH_LE_GATT_CHARACTERISTIC_VALUE), "Data");
        public static IntPtr DataSizeOffset = Marshal.OffsetOf(typeof(BTH_LE_GATT_CHARACTERISTIC_VALUE), "DataSize");
    }
}
