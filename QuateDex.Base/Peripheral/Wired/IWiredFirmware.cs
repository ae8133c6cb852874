using QuateDex.Base.Tools;

namespace QuateDex.Base.Peripheral.Wired
{
    /// <summary>
    /// The Read methods return nothing, so FirmwareVersion and DeviceName are filled later and
    /// reported by PropertyChanged.
    /// </summary>
    public interface IWiredFirmware : IWiredPeripheral
    {
        /// <summary>
        /// Версия ПО
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// Считать версию ПО
        /// </summary>
        void ReadFirmwareVersion();

        /// <summary>
        /// Имя устройства
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Считать имя устройства
        /// </summary>
        void ReadDeviceName();

        /// <summary>
        /// Установить имя устройства
        /// </summary>
        void WriteDeviceName(string value);

        /// <summary>
        /// Установить серийный номер устройства
        /// </summary>
        void WriteSerialNumber(string value);

        /// <summary>
        /// Перейти в режим обновления
        /// </summary>
        void RebootToBootloader();

        /// <summary>
        /// Перезагрузить
        /// </summary>
        void Reboot();
    }
}
