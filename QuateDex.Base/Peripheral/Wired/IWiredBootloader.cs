using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral.Wired
{
    /// <summary>
    /// UploadStatus is a property, so progress is read during the awaited upload rather than from
    /// the returned task.
    /// </summary>
    public interface IWiredBootloader : IWiredPeripheral
    {
        /// <summary>
        ///  Статус операции обновления ПО
        /// </summary>
        UploadStatus UploadStatus { get; }

        /// <summary>
        /// Выполнить операцию обновления ПО
        /// </summary>
        Task UploadFirmwareAsync(byte[] firmware);
    }
}
