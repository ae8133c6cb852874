// Stands in for the board hardware: one GATT service of the board device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuateDex.BLE;

namespace QuateDex.Stubs.BoardDevice
{
    /// <summary>
    /// A service whose characteristics become visible once discovered.
    /// </summary>
    public sealed class ServiceStub : IService
    {
        private readonly List<CharacteristicStub> characteristics = new List<CharacteristicStub>();

        public IDevice Device { get; }

        public Guid Uuid { get; }

        public IReadOnlyList<ICharacteristic> Characteristics { get; private set; }

        /// <summary>
        /// Every characteristic, discovered or not.
        /// </summary>
        internal IReadOnlyList<CharacteristicStub> All => characteristics;

        internal ServiceStub(IDevice device, Guid uuid)
        {
            Device = device;
            Uuid = uuid;
        }

        internal CharacteristicStub Add(Guid uuid, CharacteristicProperties properties, Func<byte[]> reader, Action<byte[]> writer)
        {
            var characteristic = new CharacteristicStub(this, uuid, properties, reader, writer);
            characteristics.Add(characteristic);
            return characteristic;
        }

        public Task DiscoverCharacteristicsAsync()
        {
            if (Device.ConnectionStatus != ConnectionStatus.Connected)
            {
                throw new BleException("Device " + Device.Name + " is not connected");
            }
            Characteristics = characteristics;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
