/*
 * Contract for a descriptor under a characteristic, with async read and write and its current
 * Value.
 */
using System;
using System.Threading.Tasks;

namespace QuateDex.BLE
{
    public interface IDescriptor
    {
        ICharacteristic Characteristic { get; }

        Guid Uuid { get; }

        byte[] Value { get; }

        Task WriteAsync(byte[] data);

        Task ReadAsync();
    }
}
