/*
 * Scans through a BLE adapter and uses the given factories to turn discovered devices into
 * peripherals, keeping them in an observable collection and raising PeripheralsChanged on adds and
 * removals. Each discovery or connection change runs an asynchronous check under a one-slot
 * semaphore stored in the device's UserInfo, so checks for one device are serialized. When a
 * factory needs services the device lacks, the check starts a connection and stops, and the
 * connection status handler later reruns it to discover services and ask the factories. StartScan
 * must come before any discovery, and StopScan detaches the handlers.
 */
using QuateDex.BLE;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace QuateDex.Carrier.Peripheral
{
    sealed partial class PeripheralCentral : IPeripheralCentral
    {
        static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        readonly IAdapter central;
        readonly IEnumerable<IPeripheralFactory> factories;
        /// <summary>
        /// Private mutable list; Peripherals wraps it read-only, so callers see changes but cannot
        /// edit it.
        /// </summary>
        readonly ObservableCollection<IPeripheralBase> peripherals = new ObservableCollection<IPeripheralBase>();

        public PeripheralCentral(IAdapter central, IEnumerable<IPeripheralFactory> factories)
        {
            this.central = central;
            this.factories = factories;
            Peripherals = new ReadOnlyObservableCollection<IPeripheralBase>(peripherals);
        }

        public event ScanEventHandler ScanChanged;
        public event PeripheralsEventHandler PeripheralsChanged;

        public ReadOnlyObservableCollection<IPeripheralBase> Peripherals { get; }

        public void StartScan(ScanOptions options)
        {
            logger.Info("Starting scan");
            central.DevicesDiscovered += Central_DevicesDiscovered;
            central.DevicesDisappeared += Central_DevicesDisappeared;
            central.StartScan(new ScanConfig());
            ScanChanged?.Invoke(this, new ScanEventArgs(true, true, ""));
        }

        /// <summary>
        /// A device gets a one-slot semaphore when first discovered and keeps it when reported
        /// again, so checks for the same device run one at a time.
        /// </summary>
        void Central_DevicesDiscovered(IAdapter sender, DevicesEventArgs e)
        {
            e.Devices.ForEach(device =>
            {
                if (device.GetCentralSemaphore() == null)
                    device.SetCentralSemaphore(new SemaphoreSlim(1));
                AddPeripheralIfScannedForServices(device);
            });
        }

        /// <summary>
        /// Fires for devices this class started connecting; rerunning the check lets a now
        /// connected device have its services discovered.
        /// </summary>
        void Device_ConnectionStatusChanged(IDevice sender, ConnectionStatusChangedEventArgs e)
        {
            AddPeripheralIfScannedForServices(sender);
        }

        /// <summary>
        /// Drops the peripherals of devices the adapter no longer sees.
        /// </summary>
        void Central_DevicesDisappeared(IAdapter sender, DevicesEventArgs e)
        {
            // Collected into an array first, because removing from the collection while
            // enumerating it would throw.
            var removed = peripherals.OfType<IPeripheralDevice>().Where(x => e.Devices.Contains(x.Device)).ToArray();
            foreach (var peripheral in removed)
            {
                peripherals.Remove(peripheral);
            }

            if (removed.Length != 0)
                PeripheralsChanged?.Invoke(this, new PeripheralsEventArgs(new IPeripheralBase[0], removed));
        }

        async void AddPeripheralIfScannedForServices(IDevice device)
        {
            logger.Trace("Verifing candidate " + device.Name);

            var semaphore = device.GetCentralSemaphore();

            // Relies on the semaphore created at discovery; the wait serializes checks per device.
            await semaphore.WaitAsync();

            var existing = peripherals.OfType<IPeripheralDevice>().FirstOrDefault(x => x.Device.Equals(device));
            // A device already turned into a peripheral is skipped, and the release keeps later
            // checks from blocking.
            if (existing != null)
            {
                semaphore.Release();
                return;
            }

            // True when some factory requires services and the device has none yet.
            var collectsServices = factories.Any(x => x.RequiredProperties.HasFlag(CollectingProperties.Services) && device.Services == null);
            if (collectsServices && !device.IsConnected())
            {
                // Only the first check starts a connection; the flag makes later checks release
                // the semaphore and wait for the status change instead.
                if (!device.IsCentralConnecting())
                {
                    device.SetCentralConnecting(true);
#pragma warning disable CS4014 // Call is not awaited, execution of the current method continues before the call is completed
                    device.ConnectionStatusChanged += Device_ConnectionStatusChanged;
                    // Released before Connect so that the status handler's check can take the
                    // semaphore.
                    semaphore.Release();

                    device.Connect(new ConnectionConfig { AutoConnect = true });
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                }
                else
                    semaphore.Release();
                return;
            }

            // Tracks releases made inside the try so the catch never releases twice; a second
            // release would lift the count to two and let checks overlap.
            var released = false;
            try
            {
                if (collectsServices)
                    await device.DiscoverServicesAsync();

                IPeripheralDevice peripheral = null;
                // The first factory that returns a peripheral wins, so factory order decides the
                // result.
                foreach (var factory in factories)
                {
                    var res = factory.GetPeripheral(device);
                    if (res != null)
                    {
                        peripheral = res;
                        break;
                    }
                }

                if (peripheral != null)
                {
                    // The semaphore is released before the event is raised, so handlers run
                    // outside the lock.
                    peripherals.Add(peripheral);
                    released = true;
                    semaphore.Release();
                    PeripheralsChanged?.Invoke(this, new PeripheralsEventArgs(new IPeripheralBase[] { peripheral }, new IPeripheralBase[0]));
                }
                else
                {
                    // No factory matched, so a connection made only for discovery is undone by
                    // clearing the flag, detaching the handler and disconnecting.
                    if (device.IsCentralConnecting())
                    {
                        device.SetCentralConnecting(false);
                        device.ConnectionStatusChanged -= Device_ConnectionStatusChanged;
                        released = true;
                        semaphore.Release();
                        device.Disconnect();
                    }
                    else
                        semaphore.Release();
                }
            }
            catch (Exception ex)
            {
                // On failure the semaphore is released, so a later check for this device runs.
                logger.Error("Unable to discover services for checking " + ex.Message);
                if (!released)
                    semaphore.Release();
            }
        }

        public void StopScan()
        {
            logger.Info("Stopping scan");
            central.StopScan();
            // Detaching reverses StartScan, so a later StartScan does not add duplicate handlers.
            central.DevicesDiscovered -= Central_DevicesDiscovered;
            central.DevicesDisappeared -= Central_DevicesDisappeared;
            ScanChanged?.Invoke(this, new ScanEventArgs(false, true, ""));
        }

        public void Dispose()
        {
            // Disposes the adapter only; the peripherals collection is left as it is.
            central.Dispose();
        }
    }

    static class DevicePeripheralExtensions
    {
        const string CentralConnectingKey = "IsCentralConnecting";

        public static bool IsCentralConnecting(this IDevice device)
        {
            // A device that was never flagged counts as not connecting.
            if (!device.UserInfo.ContainsKey(CentralConnectingKey))
                return false;
            return (bool)device.UserInfo[CentralConnectingKey];
        }

        public static void SetCentralConnecting(this IDevice device, bool value)
        {
            device.UserInfo[CentralConnectingKey] = value;
        }

        const string CentralSemaphoreKey = "CentralSemaphoreKey";

        public static SemaphoreSlim GetCentralSemaphore(this IDevice device)
        {
            if (!device.UserInfo.ContainsKey(CentralSemaphoreKey))
                return null;
            // Returns null both when the key is absent and when the stored value is not a
            // SemaphoreSlim.
            return device.UserInfo[CentralSemaphoreKey] as SemaphoreSlim;
        }

        public static void SetCentralSemaphore(this IDevice device, SemaphoreSlim value)
        {
            device.UserInfo[CentralSemaphoreKey] = value;
        }
    }
}
