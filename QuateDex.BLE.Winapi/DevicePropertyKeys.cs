/*
 * Holds two device property keys, each a format GUID paired with a property id, used to look up
 * device properties through DEVPROPKEY-based calls.
 */
using System;

namespace QuateDex.BLE.Winapi
{
    internal static class DevicePropertyKeys
    {
        public static DEVPROPKEY Name = new DEVPROPKEY()
        {
            Fmtid = new Guid(0xB725F130, 0x47ef, 0x101a, 0xa5, 0xf1, 0x02, 0x60, 0x8c, 0x9e, 0xEB, 0xAC),
            Pid = 10
        };
        public static DEVPROPKEY DevNodeStatus = new DEVPROPKEY()
        {
            Fmtid = new Guid(0x4340A6C5, 0x93FA, 0x4706, 0x97, 0x2C, 0x7B, 0x64, 0x80, 0x8, 0xA5, 0xA7),
            Pid = 2
        };
    }
}
