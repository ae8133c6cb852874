using System;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Device interface
    /// </summary>
    internal sealed class DeviceInterface : IEquatable<DeviceInterface>
    {
        /// <summary>
        /// Path
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Device list
        /// </summary>
        public DevicesList List { get; private set; }
        /// <summary>
        /// Interface info
        /// </summary>
        public SP_DEVICE_INTERFACE_DATA InterfaceInfo { get; private set; }
        /// <summary>
        /// Device info
        /// </summary>
        public SP_DEVINFO_DATA DeviceInfo { get; private set; }
        /// <summary>
        /// Interface guid
        /// </summary>
        public Guid InterfaceClassGuid
        {
            get
            {
                // This is the interface class GUID taken from the SetupAPI data, which is not
                // necessarily the same as DevicesList.ClassGuid.
                return InterfaceInfo.InterfaceClassGuid;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Device path</param>
        /// <param name="deviceInfo">Device info</param>
        /// <param name="interfaceInfo">Interface info</param>
        /// <param name="list">Device list</param>
        public DeviceInterface(string path, SP_DEVINFO_DATA deviceInfo, SP_DEVICE_INTERFACE_DATA interfaceInfo, DevicesList list)
        {
            Path = path;
            List = list;
            DeviceInfo = deviceInfo;
            InterfaceInfo = interfaceInfo;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other">Other</param>
        /// <returns>Result</returns>
        public bool Equals(DeviceInterface other)
        {
            if (other == null)
            {
                return false;
            }

            // Identity rests on the device path alone. Interfaces whose detail lookup failed carry
            // an empty path and therefore compare equal to each other.
            return Path == other.Path;
        }

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            var cast = other as DeviceInterface;
            if (cast != null)
            {
                return Equals(cast);
            }

            return false;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // This hash stays consistent with Equals because both use only Path. A null Path would
            // throw here.
            return Path.GetHashCode();
        }
    }
}
