/*
 * Contract for a Bluetooth adapter that scans with a ScanConfig, keeps the visible devices and
 * raises events when devices appear, disappear or the status changes.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.BLE
{
    public interface IAdapter : IDisposable
    {
        event DevicesChangedEventHandler DevicesDiscovered;

        event DevicesChangedEventHandler DevicesDisappeared;

        event AdapterStatusEventHandler StatusChanged;

        IReadOnlyList<IDevice> Devices { get; }
        bool IsScanning { get; }
        AdapterStatus Status { get; }

        void StartScan(ScanConfig config);
        void StopScan();
    }
}
