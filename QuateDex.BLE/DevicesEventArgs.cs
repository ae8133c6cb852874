/*
 * Event arguments holding a list of devices that were found or lost.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.BLE
{
    public class DevicesEventArgs : EventArgs
    {
        public readonly IReadOnlyList<IDevice> Devices;

        public DevicesEventArgs(IReadOnlyList<IDevice> devices) => Devices = devices;

        /// <summary>
        /// A null device yields an empty array, not a one-element array holding null.
        /// </summary>
        public DevicesEventArgs(IDevice device) => Devices = device != null ? new[] { device} : new IDevice[0];
    }
}
