/*
 * Peripheral central that never finds devices. Its Peripherals view wraps a private collection
 * that nothing adds to. StartScan and StopScan only raise ScanChanged, reporting success with an
 * empty reason. PeripheralsChanged is never raised, and Dispose does nothing.
 */
using System;
using System.Collections.ObjectModel;

namespace QuateDex.Base.Peripheral.Wired.Stub
{
    public sealed class WiredPeripheralCentralStub : IPeripheralCentral, IDisposable
    {
        public event ScanEventHandler ScanChanged;
        public event PeripheralsEventHandler PeripheralsChanged;

        public ReadOnlyObservableCollection<IPeripheralBase> Peripherals { get; }

        readonly ObservableCollection<IPeripheralBase> peripherals = new ObservableCollection<IPeripheralBase>();

        public WiredPeripheralCentralStub()
		{
			Peripherals = new ReadOnlyObservableCollection<IPeripheralBase>(peripherals);
		}

		public void StartScan(ScanOptions options)
		{
            ScanChanged?.Invoke(this, new ScanEventArgs(true, true, String.Empty));
		}

		public void StopScan()
		{
            ScanChanged?.Invoke(this, new ScanEventArgs(false, true, String.Empty));
        }

        public void Dispose()
        {
        }
    }
}
