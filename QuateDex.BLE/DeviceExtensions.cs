/*
 * Extension helpers that find a device's service by UUID and test its connection status; the
 * lookups give null or false when Services is null.
 */
using System;
using System.Linq;

namespace QuateDex.BLE
{
    public static class DeviceExtensions
    {
        public static IService GetKnownService(this IDevice device, Guid serviceUuid) => device.Services?.FirstOrDefault(service => service.Uuid == serviceUuid);
        public static bool ContainsKnownService(this IDevice device, Guid serviceUuid) => device.GetKnownService(serviceUuid) != null;

        /// <summary>
        /// Counts Connected as well as Connecting, so it stays true from the start of a connection
        /// onward.
        /// </summary>
        public static bool IsConnecting(this IDevice device) => device.ConnectionStatus == ConnectionStatus.Connecting || device.ConnectionStatus == ConnectionStatus.Connected;
        public static bool IsConnected(this IDevice device) => device.ConnectionStatus == ConnectionStatus.Connected;
    }

}
