/*
 * Finds a service's characteristic by UUID, returning the first match, or null when none matches
 * or Characteristics is null.
 */
using System;
using System.Linq;

namespace QuateDex.BLE
{
    public static class ServiceExtensions
    {
        public static ICharacteristic GetKnownCharacteristic(this IService service, Guid characteristicUuid) => service.Characteristics?.FirstOrDefault(x => x.Uuid == characteristicUuid);
        public static bool ContainsKnownCharacteristic(this IService service, Guid characteristicUuid) => service.GetKnownCharacteristic(characteristicUuid) != null;
    }
}
