/*
 * Checks the QuateDex.BLE helpers against Fake proxies of IDevice, IService and ICharacteristic,
 * whose getters return preset values. The helpers covered are GuidConverter's short-id-to-UUID
 * conversion and the order of its first four reserved entries, the lookups by Uuid, and the
 * mapping from ConnectionStatus to IsConnecting and IsConnected. A null Services or
 * Characteristics list stands for discovery that has not yet happened, and every lookup must
 * answer it with null or false instead of throwing.
 */
using System;
using System.Linq;
using QuateDex.BLE;
using Xunit;

namespace DradeTra.Tests.Ble
{
    public class BleTests
    {
        [Fact]
        public void GuidConverter_PutsShortIdIntoBaseUuid_AndListsReservedServices()
        {
            // The 16-bit id fills the first eight hex digits of the Bluetooth base UUID, so 0x1800
            // gives 00001800-0000-1000-8000-00805F9B34FB.
            Assert.Equal(new Guid("00001800-0000-1000-8000-00805F9B34FB"), GuidConverter.GetBLEGuid(0x1800));
            // Only the first eight hex digits of entries 0 to 3 are compared, which fixes their
            // order but says nothing about later entries.
            Assert.Equal(
                new[] { "00001800", "00001801", "00001812", "00001813" },
                new[] { 0, 1, 2, 3 }.Select(i => GuidConverter.ReservedGuids[i].ToString().Substring(0, 8)));
        }

        [Fact]
        public void DeviceExtensions_FindServiceByUuid_AndNullBeforeDiscovery()
        {
            var uuid = GuidConverter.GetBLEGuid(0x180F);
            var service = Fake<IService>.Create(("Uuid", uuid));
            var other = Fake<IService>.Create(("Uuid", GuidConverter.GetBLEGuid(0x1800)));
            var device = Fake<IDevice>.Create(("Services", new[] { other, service }));
            // The tuple value null is stored as is, so the Services getter returns null here.
            var undiscovered = Fake<IDevice>.Create(("Services", null));

            Assert.Same(service, device.GetKnownService(uuid));
            Assert.True(device.ContainsKnownService(uuid));
            Assert.Null(device.GetKnownService(Guid.NewGuid()));
            Assert.Null(undiscovered.GetKnownService(uuid));
            Assert.False(undiscovered.ContainsKnownService(uuid));
        }

        /// <summary>
        /// Connected counts as both connecting and connected, Connecting as connecting only, and
        /// Disconnecting as neither.
        /// </summary>
        [Theory]
        [InlineData(ConnectionStatus.Connected, true, true)]
        [InlineData(ConnectionStatus.Connecting, true, false)]
        [InlineData(ConnectionStatus.Disconnecting, false, false)]
        public void DeviceExtensions_ConnectionState(ConnectionStatus status, bool connecting, bool connected)
        {
            var device = Fake<IDevice>.Create(("ConnectionStatus", status));
            Assert.Equal(connecting, device.IsConnecting());
            Assert.Equal(connected, device.IsConnected());
        }

        [Fact]
        public void ServiceExtensions_FindCharacteristicByUuid_AndNullBeforeDiscovery()
        {
            var uuid = Guid.NewGuid();
            var characteristic = Fake<ICharacteristic>.Create(("Uuid", uuid));
            // The wanted characteristic sits second, so the lookup has to scan past a non-matching
            // entry.
            var service = Fake<IService>.Create(("Characteristics", new[] { Fake<ICharacteristic>.Create(("Uuid", Guid.NewGuid())), characteristic }));
            var undiscovered = Fake<IService>.Create(("Characteristics", null));

            Assert.Same(characteristic, service.GetKnownCharacteristic(uuid));
            Assert.True(service.ContainsKnownCharacteristic(uuid));
            Assert.False(service.ContainsKnownCharacteristic(Guid.NewGuid()));
            Assert.Null(undiscovered.GetKnownCharacteristic(uuid));
            Assert.False(undiscovered.ContainsKnownCharacteristic(uuid));
        }
    }
}
