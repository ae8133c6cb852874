/*
 * Contract for a remote device: its identity, discovered services, connection status with change
 * events, and a string-keyed UserInfo dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuateDex.BLE
{
    public interface IDevice : IDisposable
    {
        Guid Uuid { get; }

        string Name { get; }

        IReadOnlyList<IService> Services { get; }

        ConnectionStatus ConnectionStatus { get; }

        Dictionary<string, object> UserInfo { get; }

        Task DiscoverServicesAsync();

        event ConnectionStatusChangedEventHandler ConnectionStatusChanged;

        void Connect(ConnectionConfig config);

        void Disconnect();
    }
}
