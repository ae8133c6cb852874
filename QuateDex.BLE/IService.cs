/*
 * Contract for a GATT service on a device; its characteristics are discovered asynchronously and
 * then listed through Characteristics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuateDex.BLE
{
    public interface IService : IDisposable
    {
        IDevice Device { get; }
        /// <summary>
        /// Gets the uuid.
        /// </summary>
        Guid Uuid { get; }

        IReadOnlyList<ICharacteristic> Characteristics { get; }

        Task DiscoverCharacteristicsAsync();
    }
}
