/*
 * Sequential interop mirror of a GATT service: its UUID and attribute handle.
 */
namespace QuateDex.BLE.Winapi
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    internal struct BTH_LE_GATT_SERVICE
    {
        public BTH_LE_UUID ServiceUuid;
        public ushort AttributeHandle;
    }
}
