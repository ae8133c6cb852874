using System;

namespace QuateDex.BLE.Winapi 
{
    /// <summary>
    /// Device property changed event
    /// </summary>
    internal class DevicePropertyChangedEventArgs : EventArgs 
    {
        /// <summary>
        /// Key 
        /// </summary>
        public DEVPROPKEY PropertyKey { get; private set; }
        /// <summary>
        /// Value
        /// </summary>
        public DeviceProperty PropertyValue { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyKey">Key</param>
        /// <param name="propertyValue">Value</param>
        public DevicePropertyChangedEventArgs(DEVPROPKEY propertyKey, DeviceProperty propertyValue) 
        {
            // Both values are stored as given and are read-only after construction.
            PropertyKey = propertyKey;
            PropertyValue = propertyValue;
        }
    }
}
