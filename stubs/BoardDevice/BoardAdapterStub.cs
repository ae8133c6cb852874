// Stands in for the board hardware: the Bluetooth adapter that finds the board devices.
using System.Collections.Generic;
using QuateDex.BLE;

namespace QuateDex.Stubs.BoardDevice
{
    /// <summary>
    /// An adapter that reports the devices it was given when a scan starts.
    /// </summary>
    public sealed class BoardAdapterStub : IAdapter
    {
        private readonly List<IDevice> devices;

        public event DevicesChangedEventHandler DevicesDiscovered;

        /// <summary>
        /// The stand-in's devices never go away and its power never changes.
        /// </summary>
        public event DevicesChangedEventHandler DevicesDisappeared { add { } remove { } }

        public event AdapterStatusEventHandler StatusChanged { add { } remove { } }

        public IReadOnlyList<IDevice> Devices => devices;

        public bool IsScanning { get; private set; }

        public AdapterStatus Status => AdapterStatus.PoweredOn;

        public BoardAdapterStub(params IDevice[] devices)
        {
            this.devices = new List<IDevice>(devices);
        }

        public void StartScan(ScanConfig config)
        {
            IsScanning = true;
            DevicesDiscovered?.Invoke(this, new DevicesEventArgs(devices.ToArray()));
        }

        public void StopScan()
        {
            IsScanning = false;
        }

        public void Dispose()
        {
            IsScanning = false;
        }
    }
}
