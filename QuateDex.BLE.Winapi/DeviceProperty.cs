using QuateDex.Base.Core;

using System;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Device property
    /// </summary>
    internal sealed class DeviceProperty : IEquatable<DeviceProperty>
    {
        /// <summary>
        /// Value
        /// </summary>
        public byte[] Value { get; set; }
        /// <summary>
        /// DEVPROPTYPE
        /// </summary>
        public ulong Type { get; set; }
        /// <summary>
        /// Error
        /// </summary>
        public ulong Error { get; set; }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other">Other</param>
        /// <returns>Result</returns>
        public bool Equals(DeviceProperty other)
        {
            if (other == null)
            {
                return false;
            }

            // A null Value on this instance throws, so Value should be assigned before comparing.
            return Type == other.Type &&
                Error == other.Error &&
                Value.SequenceEqual(other.Value);
        }
    }
}
