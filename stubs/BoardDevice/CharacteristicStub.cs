// Stands in for the board hardware: one GATT characteristic of the board device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuateDex.BLE;

namespace QuateDex.Stubs.BoardDevice
{
    /// <summary>
    /// A characteristic whose reads and writes are served by the board stand-in.
    /// </summary>
    public sealed class CharacteristicStub : ICharacteristic
    {
        private readonly Func<byte[]> reader;
        private readonly Action<byte[]> writer;

        public Guid Uuid { get; }

        public byte[] Value { get; private set; } = new byte[0];

        public CharacteristicProperties Properties { get; }

        public IService Service { get; }

        public IReadOnlyList<IDescriptor> Descriptors { get; } = new IDescriptor[0];

        /// <summary>
        /// True while the central has notifications or indications enabled.
        /// </summary>
        public bool IsNotifying { get; internal set; }

        public event CharacteristicValueChangeEventHandler ValueChanged;

        internal CharacteristicStub(IService service, Guid uuid, CharacteristicProperties properties, Func<byte[]> reader, Action<byte[]> writer)
        {
            Service = service;
            Uuid = uuid;
            Properties = properties;
            this.reader = reader;
            this.writer = writer;
        }

        public Task EnableNotificationsAsync(bool useIndicationIfAvailable = false)
        {
            CheckConnected();
            IsNotifying = true;
            return Task.CompletedTask;
        }

        public Task DisableNotificationsAsync()
        {
            IsNotifying = false;
            return Task.CompletedTask;
        }

        public Task ReadValueAsync()
        {
            CheckConnected();
            if (reader == null)
            {
                throw new BleException("Characteristic " + Uuid + " is not readable");
            }
            Value = reader();
            return Task.CompletedTask;
        }

        public Task WriteValueAsync(byte[] value, bool writeWithoutResponse = false)
        {
            CheckConnected();
            if (writer == null)
            {
                throw new BleException("Characteristic " + Uuid + " is not writable");
            }
            writer(value);
            return Task.CompletedTask;
        }

        public Task DiscoverDescriptorsAsync() => Task.CompletedTask;

        public void Dispose()
        {
        }

        /// <summary>
        /// Sends a notification or indication; dropped while the central has not enabled them.
        /// </summary>
        internal void Notify(byte[] value)
        {
            if (!IsNotifying)
            {
                return;
            }
            Value = value;
            ValueChanged?.Invoke(this, new CharacteristicValueChangedEventArgs(value));
        }

        private void CheckConnected()
        {
            if (Service.Device.ConnectionStatus != ConnectionStatus.Connected)
            {
                throw new BleException("Device " + Service.Device.Name + " is not connected");
            }
        }
    }
}
