/*
 * Holds a UUID as either a 16-bit short form or a full GUID; IsShortUuid tells which overlapping
 * field at offset 4 is valid.
 */
namespace QuateDex.BLE.Winapi
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit)]
    internal struct BTH_LE_UUID
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.U1)]
        public bool IsShortUuid;

        [FieldOffset(4)]
        public ushort ShortUuid;

        [FieldOffset(4)]
        public Guid LongUuid;
    }
}
