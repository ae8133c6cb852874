using QuateDex.Base.Tools;

namespace QuateDex.Base.Peripheral.Wired
{
    /// <summary>
    /// Switching OperationsAwaitable changes whether callers wait on calls or on change events.
    /// </summary>
    public interface IWiredPeripheral : IPeripheralBase
    {
        /// <summary>
        /// Серийный номер
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Путь до устройства 
        /// </summary>
        string DevicePath { get; }

        /// <summary>
        /// Операции с устройством выполняются асинхронно (через вызовы запроса и события изменения)
        /// </summary>
        bool OperationsAwaitable { get; set; }
    }
}
