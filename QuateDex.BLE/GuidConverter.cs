/*
 * Builds 128-bit UUIDs from 16-bit values by OR-ing each value into the Bluetooth Base UUID, and
 * precomputes a list of such UUIDs.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.BLE
{
    public static class GuidConverter
    {
        /// <summary>
        /// On little-endian hosts bytes 0 and 1 form the low half of the Guid's first field, so
        /// 0x1234 becomes 00001234-0000-1000-8000-00805F9B34FB.
        /// </summary>
        public static Guid GetBLEGuid(ushort value)
        {
            byte[] guidbytes = BitConverter.GetBytes(value);
            var newguidbytes = new byte[16];
            newguidbytes[1] = guidbytes[1];
            newguidbytes[0] = guidbytes[0];
            return Combine(BaseBLEUuid, new Guid(newguidbytes));
        }

        private static Guid BaseBLEUuid => new Guid("00000000-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// A bytewise OR of both Guids, which works because the base's first four bytes are zero.
        /// </summary>
        private static Guid Combine(this Guid guid, Guid another)
        {
            var arguid = guid.ToByteArray();
            var aranother = another.ToByteArray();
            for (int i = 0; i < arguid.Length; i++)
            {
                arguid[i] |= aranother[i];
            }
            return new Guid(arguid);
        }

        public static IReadOnlyList<Guid> ReservedGuids = new Guid[]
        {
            GetBLEGuid(0x1800),
            GetBLEGuid(0x1801),
            GetBLEGuid(0x1812),
            GetBLEGuid(0x1813),
        };
    }
}
