/*
 * Wraps a native GATT descriptor owned by a Characteristic and exposes its UUID and raw struct.
 * Reading and writing throw NotSupportedException, and Value is never assigned, so it stays null.
 */
using System;
using System.Threading.Tasks;

namespace QuateDex.BLE.Winapi
{
    internal sealed class Descriptor : IDescriptor
    {
		private readonly Characteristic characteristic;

		public ICharacteristic Characteristic => characteristic;

		public Guid Uuid { get; private set; }

		/// <summary>
		/// Characteristic.UpdateClientConfiguration uses this flag to pick the descriptor it
		/// writes.
		/// </summary>
		public bool IsClientConfiguration => Impl.DescriptorType == BTH_LE_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration;

		public byte[] Value { get; private set; }

        public BTH_LE_GATT_DESCRIPTOR Impl { get; }

        public Task ReadAsync()
        {
            throw new NotSupportedException();
        }

        public Task WriteAsync(byte[] data)
        {
            throw new NotSupportedException();
        }

        public Descriptor(BTH_LE_GATT_DESCRIPTOR impl, Characteristic characteristic)
		{
			Impl = impl;
			Uuid = BluetoothApis.GetGuid(impl.DescriptorUuid);
			this.characteristic = characteristic;
		}
    }
}
