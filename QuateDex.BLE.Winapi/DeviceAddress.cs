/*
 * Holds a six-byte device address and converts it between raw bytes, a twelve-digit hex string and
 * a Guid. An address comes from a byte array, from hex text through TryParseString, or from a
 * device path through TryParseDevicePath. TryParseDevicePath cuts twelve characters out of the
 * path and hands them to TryParseString. Both parsers return false with a zero-filled address
 * rather than throwing.
 */
using QuateDex.Base.Core;

using System;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Device address
    /// </summary>
    internal sealed class DeviceAddress : IEquatable<DeviceAddress>
    {
        /// <summary>
        /// Bytes
        /// </summary>
        public byte[] Bytes { get; private set; }
        /// <summary>
        /// Uuid
        /// </summary>
        public Guid Uuid
        {
            get
            {
                // The six address bytes fill the start of a 16-byte array and the other ten stay
                // zero, so the Guid constructor's own byte layout decides where the address lands.
                var uuidBytes = new byte[16];
                Array.Copy(Bytes, uuidBytes, Math.Min(uuidBytes.Length, Bytes.Length));
                return new Guid(uuidBytes);
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Bytes is set by every constructor, so this null branch cannot be reached.
            if (Bytes == null)
            {
                return "";
            }

            var result = "";
            foreach (var addressByte in Bytes)
            {
                // Each byte becomes two uppercase hex digits with no separator, so six bytes give
                // a 12-character string such as 001A7DDA7113.
                result += String.Format("{0:X2}", addressByte);
            }

            return result;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other">Other</param>
        /// <returns>Result</returns>
        public bool Equals(DeviceAddress other)
        {
            if (other == null)
            {
                return false;
            }

            return Bytes.SequenceEqual(other.Bytes);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bytes">Bytes</param>
        public DeviceAddress(byte[] bytes)
        {
            // A null array fails here when Length is read; the array is stored by reference, so
            // later changes by the caller show in Bytes.
            if (bytes.Length != 6)
            {
                throw new ArgumentOutOfRangeException("bytes", "Expected 6 bytes address length");
            }

            Bytes = bytes;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceAddress()
        {
            Bytes = new byte[6];
        }

        /// <summary>
        /// Try parse string
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="address">Result</param>
        /// <returns>Result</returns>
        public static bool TryParseString(string value, out DeviceAddress address)
        {
            byte[] result;
            if (!Utils.TryParseHexSequence(value, out result))
            {
                address = new DeviceAddress();
                return false;
            }

            // A hex sequence that parses but has a byte count other than six is refused too.
            if (result.Length != 6)
            {
                address = new DeviceAddress();
                return false;
            }

            address = new DeviceAddress(result);
            return true;
        }

        /// <summary>
        /// Try parse device path
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="address">Result</param>
        /// <returns>Result</returns>
        public static bool TryParseDevicePath(string path, out DeviceAddress address)
        {
            // Matches an underscore, twelve letters or digits and a hash. Only the first match is
            // used, and Substring drops the underscore and hash to leave the twelve characters;
            // TryParseString then decides whether they are valid hex.
            var regex = new System.Text.RegularExpressions.Regex("_[A-Za-z0-9]{12}#");
            var matches = regex.Matches(path);
            if (matches.Count > 0)
            {
                var value = matches[0].Value;
                DeviceAddress result;
                if (TryParseString(value.Substring(1, value.Length - 2), out result))
                {
                    address = result;
                    return true;
                }
            }

            address = new DeviceAddress();
            return false;
        }
    }
}
