/*
 * Contract for a GATT characteristic with its value, properties, parent service and descriptors;
 * ReadValueAsync returns a plain Task, so callers take data from Value or ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuateDex.BLE
{
    public interface ICharacteristic : IDisposable
    {
        /// <summary>
        /// Gets the uuid.
        /// </summary>
        Guid Uuid { get; }

        byte[] Value { get; }

        CharacteristicProperties Properties { get; }

        IService Service { get; }

        IReadOnlyList<IDescriptor> Descriptors { get; }

        event CharacteristicValueChangeEventHandler ValueChanged;

        /// <summary>
        /// The flag asks for indication in place of notification when the characteristic offers it.
        /// </summary>
        Task EnableNotificationsAsync(bool useIndicationIfAvailable = false);

        Task DisableNotificationsAsync();

        Task ReadValueAsync();

        Task WriteValueAsync(byte[] value, bool writeWithoutResponse = false);
        Task DiscoverDescriptorsAsync();
    }
}
