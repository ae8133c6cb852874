/*
 * Defines the shared peripheral contract: identity, a connection status reported through
 * PropertyChanged, asynchronous start and stop, and disposal.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    public enum PeripheralStatus
    {
        Disconnected,
        Connected,
        Connecting
    }

    public static class PeripheralProperty
    {
        /// <summary>
        /// nameof keeps these strings matching the interface property names raised in
        /// PropertyChanged.
        /// </summary>
        public const string Status = nameof(IPeripheralBase.Status);
        public const string Id = nameof(IPeripheralBase.Id);
        public const string Name = nameof(IPeripheralBase.Name);
    }

    public interface IPeripheralBase : INotifyPropertyChanged, System.IDisposable
    {
        string Id { get; }

        string Name { get; }

        PeripheralStatus Status { get; }

        Task StartAsync();

        Task StopAsync();
    }
}
