using System.Collections.ObjectModel;
using QuateDex.Base.Board.Mock;
using QuateDex.Base.Peripheral;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// The mock board central, plus Report to announce a chosen board as newly found (the mock's own
    /// boards get fresh ids on every scan, so a remembered id never comes back from it).
    /// </summary>
    public sealed class ReportingCentral : IPeripheralCentral
    {
        private readonly BoardCentralMock inner = new BoardCentralMock();

        public ReportingCentral()
        {
            inner.PeripheralsChanged += (s, e) => PeripheralsChanged?.Invoke(this, e);
            inner.ScanChanged += (s, e) => ScanChanged?.Invoke(this, e);
        }

        public event ScanEventHandler ScanChanged;
        public event PeripheralsEventHandler PeripheralsChanged;
        public ReadOnlyObservableCollection<IPeripheralBase> Peripherals => inner.Peripherals;
        public void StartScan(ScanOptions options) => inner.StartScan(options);
        public void StopScan() => inner.StopScan();
        public void Dispose() => inner.Dispose();

        public void Report(IPeripheralBase peripheral) =>
            PeripheralsChanged?.Invoke(this, new PeripheralsEventArgs(new[] { peripheral }, new IPeripheralBase[0]));
    }
}
