using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Reads the properties of one device of a device list and reports those that change.
    /// </summary>
    internal sealed class DeviceInfo
    {
        private readonly object lockThis = new object();
        /// <summary>
        /// The last value read by Update for each key.
        /// </summary>
        private readonly Dictionary<DEVPROPKEY, DeviceProperty> known = new Dictionary<DEVPROPKEY, DeviceProperty>();

        /// <summary>
        /// Device list
        /// </summary>
        public DevicesList List { get; private set; }

        /// <summary>
        /// Device data within the list
        /// </summary>
        public SP_DEVINFO_DATA Data { get; private set; }

        /// <summary>
        /// Raised by Update, on the thread that calls it, when a property differs from its last
        /// read.
        /// </summary>
        public event DevicePropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list">Device list</param>
        /// <param name="data">Device data</param>
        public DeviceInfo(DevicesList list, SP_DEVINFO_DATA data)
        {
            List = list;
            Data = data;
        }

        /// <summary>
        /// Reads a property. On failure Value is empty and Error holds the Win32 error.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Property</returns>
        public DeviceProperty GetProperty(DEVPROPKEY key)
        {
            var result = new DeviceProperty() { Value = new byte[0] };
            var data = Data;
            ulong type;
            uint requiredSize;

            // The sizing call fails with an insufficient-buffer error and reports requiredSize.
            SetupApi.SetupDiGetDeviceProperty(List.Handle, ref data, ref key, out type, null, 0, out requiredSize, 0);
            if (requiredSize == 0)
            {
                result.Error = (ulong)Marshal.GetLastWin32Error();
                return result;
            }

            var buffer = new byte[requiredSize];
            if (!SetupApi.SetupDiGetDeviceProperty(List.Handle, ref data, ref key, out type, buffer, requiredSize, out requiredSize, 0))
            {
                result.Error = (ulong)Marshal.GetLastWin32Error();
                return result;
            }

            result.Type = type;
            result.Value = buffer;
            return result;
        }

        /// <summary>
        /// Reads a property again and raises PropertyChanged when it differs from the last read.
        /// </summary>
        /// <param name="key">Key</param>
        public void Update(DEVPROPKEY key)
        {
            var value = GetProperty(key);
            bool changed;
            lock (lockThis)
            {
                DeviceProperty last;
                changed = !known.TryGetValue(key, out last) || !value.Equals(last);
                known[key] = value;
            }
            if (changed)
            {
                PropertyChanged?.Invoke(this, new DevicePropertyChangedEventArgs(key, value));
            }
        }
    }
}
