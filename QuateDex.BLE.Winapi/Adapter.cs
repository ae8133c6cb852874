/*
 * Polls on a timer for the present device interfaces of one fixed interface class and keeps a list
 * of Device objects in step with them. StartScan arms the timer and StopScan disarms it. Each tick
 * enumerates interfaces outside the lock, then under lockThis splits the cached list into kept and
 * removed entries and appends a new Device for each unknown interface. After leaving the lock it
 * raises DevicesDisappeared, then DevicesDiscovered, on the timer's thread.
 */
using QuateDex.Base.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QuateDex.BLE.Winapi
{
    internal sealed class Adapter : IAdapter
    {
        private readonly object lockThis = new object();
        private List<Device> devices = new List<Device>();

        /// <summary>
        /// Created with the single-argument Timer constructor, so it stays disarmed until StartScan
        /// calls Change.
        /// </summary>
        private readonly Timer scanTimer;
        private bool disposed;

        public bool IsScanning { get; private set; }
        public AdapterStatus Status => AdapterStatus.PoweredOn;
        /// <summary>
        /// Each tick builds a fresh list and swaps it in under the lock instead of editing the
        /// published one, so a returned list is not changed by later ticks.
        /// </summary>
        public IReadOnlyList<IDevice> Devices { get { lock (lockThis) { return devices; } } }

        public event DevicesChangedEventHandler DevicesDiscovered;

        public event DevicesChangedEventHandler DevicesDisappeared;

        public event AdapterStatusEventHandler StatusChanged;

        public Adapter()
        {
            scanTimer = new Timer(ScanTick);
        }

        public void StartScan(ScanConfig config)
        {
            // A second StartScan while scanning is ignored, so its config does not alter the
            // running period.
            if (IsScanning)
            {
                return;
            }
            IsScanning = true;
            // A due time of 0 runs the first tick at once on a thread-pool thread; later ticks
            // follow at the period given by ScanTime.
            scanTimer.Change(0, BleScanTypeExtension.ScanTime(config.ScanType));
        }

        public void StopScan()
        {
            if (!IsScanning)
            {
                return;
            }
            // Disarming does not wait for a tick already in progress, which can still finish and
            // raise events.
            scanTimer.Change(Timeout.Infinite, Timeout.Infinite);
            IsScanning = false;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            // Stops the polling, so no tick runs or raises events after this.
            scanTimer.Dispose();
        }

        private void ScanTick(object state)
        {
            // The system query runs before taking the lock, so Devices readers are not blocked
            // while interfaces are enumerated.
            var list = DevicesList.PresentInterface(BluetoothApis.BluetoothInterfaceUuid);
            var presented = list.GetInterfaces();
            List<Device> removed = new List<Device>();
            List<Device> kept = new List<Device>();
            List<Device> added = new List<Device>();
            lock (lockThis)
            {
                foreach (var d in devices)
                {
                    if (presented.Contains(d.DeviceInterface))
                    {
                        kept.Add(d);
                    }
                    else
                    {
                        removed.Add(d);
                    }
                }
                devices = kept;
                foreach (var deviceInterface in presented)
                {
                    // Matching is by Equals on the interface. Example: cached {A, B} and present
                    // {B, C} give removed {A}, kept {B}, added {C}, and devices becomes {B, C}.
                    int index = devices.FindIndex(x => x.DeviceInterface.Equals(deviceInterface));
                    if (index < 0)
                    {
                        var d = new Device(deviceInterface);
                        devices.Add(d);
                        added.Add(d);
                    }
                }
            }
            // Events are raised after the lock is released, so handlers do not run while holding
            // it.
            if (removed.Count != 0)
            {
                DevicesEventArgs e = new DevicesEventArgs(removed);
                DevicesDisappeared?.Invoke(this, e);
            }
            if (added.Count != 0)
            {
                DevicesEventArgs e = new DevicesEventArgs(added);
                DevicesDiscovered?.Invoke(this, e);
            }
        }

        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
    }
}
