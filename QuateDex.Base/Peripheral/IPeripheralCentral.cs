using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the field order and leaves no padding, so the struct
    /// can be passed as raw bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScanOptions
    {
        /// <summary>
        /// The unit and the meaning of zero or negative values are up to each implementation.
        /// </summary>
        public double PreferredInterval;
    }

    public delegate void ScanEventHandler(object sender, ScanEventArgs e);
    public delegate void PeripheralsEventHandler(object sender, PeripheralsEventArgs e);
    
    /// <summary>
    /// Peripherals is read-only to callers; the central alone adds and removes entries, and
    /// PeripheralsChanged reports those changes.
    /// </summary>
    public interface IPeripheralCentral: IDisposable
    {
        /// <summary>
        /// Запуск сканирования
        /// </summary>
        void StartScan(ScanOptions options);

        /// <summary>
        /// Остановка сканирования
        /// </summary>
        void StopScan();

        /// <summary>
        /// Изменилось состояние сканирования
        /// </summary>
        event ScanEventHandler ScanChanged;
        
        /// <summary>
        /// Изменился список обнаруженных устройств
        /// </summary>
        event PeripheralsEventHandler PeripheralsChanged;

        /// <summary>
        /// Найденные устройства
        /// </summary>
        ReadOnlyObservableCollection<IPeripheralBase> Peripherals { get; }

    }
}
