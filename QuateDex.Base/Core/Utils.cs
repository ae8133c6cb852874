using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Bit fields, checksums, hex text and raw struct bytes for device protocols.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The count bits of value starting at bit start (0 is the least significant), moved down
        /// to bit 0.
        /// </summary>
        public static byte ExtractBits(this byte value, int start, int count)
        {
            return (byte)((value >> start) & ((1 << count) - 1));
        }

        /// <summary>
        /// Bit number bit of value as 0 or 1.
        /// </summary>
        public static byte ExtractBit(this byte value, int bit)
        {
            return ExtractBits(value, bit, 1);
        }

        /// <summary>
        /// The count bits (at most 32) of bits starting at index start, the first one least
        /// significant.
        /// </summary>
        public static uint ExtractUInt32Bits(BitArray bits, int start, int count)
        {
            uint result = 0;
            for (var i = 0; i < count; i++)
            {
                if (bits[start + i])
                {
                    result |= 1u << i;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the low count bits of value into target at bit start, keeping target's other
        /// bits.
        /// </summary>
        public static void UnionBits(ref byte target, byte value, int start, int count)
        {
            var mask = ((1 << count) - 1) << start;
            target = (byte)((target & ~mask) | ((value << start) & mask));
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE (polynomial 0x1021, initial value 0xFFFF) of count bytes of data
        /// from offset.
        /// </summary>
        public static ushort ComputeCrc16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Upper-case hex digits separated by spaces, e.g. "0A FF 01".
        /// </summary>
        public static string BytesToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }

        /// <summary>
        /// Reads two hex digits per byte, with no separators; fails on odd length or a non-hex
        /// digit.
        /// </summary>
        public static bool TryParseHexSequence(string value, out byte[] result)
        {
            result = null;
            if (value == null || value.Length % 2 != 0)
            {
                return false;
            }

            var bytes = new byte[value.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(value.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return false;
                }
            }

            result = bytes;
            return true;
        }

        /// <summary>
        /// The struct whose in-memory layout is the start of bytes; T must hold no references.
        /// </summary>
        public static T DecodeStruct<T>(this byte[] bytes)
        {
            CheckUnmanaged<T>();
            if (bytes.Length < Unsafe.SizeOf<T>())
            {
                throw new ArgumentException($"Expected {Unsafe.SizeOf<T>()} bytes for {typeof(T).Name}, but received {bytes.Length}", nameof(bytes));
            }
            return Unsafe.ReadUnaligned<T>(ref bytes[0]);
        }

        /// <summary>
        /// The in-memory layout of the struct as bytes; T must hold no references.
        /// </summary>
        public static byte[] EncodeStruct<T>(this T value)
        {
            CheckUnmanaged<T>();
            var bytes = new byte[Unsafe.SizeOf<T>()];
            Unsafe.WriteUnaligned(ref bytes[0], value);
            return bytes;
        }

        /// <summary>
        /// Marshals the native struct at ptr.
        /// </summary>
        public static T DecodeStruct<T>(IntPtr ptr)
        {
            return Marshal.PtrToStructure<T>(ptr);
        }

        /// <summary>
        /// Native memory holding the marshalled value; the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr AllocHGlobal<T>(T value)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, ptr, false);
            return ptr;
        }

        private static void CheckUnmanaged<T>()
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
            {
                throw new NotSupportedException($"{typeof(T).Name} holds references and has no raw byte layout");
            }
        }
    }
}
