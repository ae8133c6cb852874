/*
 * Gives the bootloader or firmware peripheral adapter, asking Package.WiredProvider afresh on
 * every call.
 */
using QuateDex.Base.Peripheral;

namespace DradeTra.Model
{
    static class WiredManager
    {
        public static IPeripheralCentral GetBootloaderCentral() => Package.WiredProvider.GetBootloaderAdapter();
        public static IPeripheralCentral GetFirmwareCentral() => Package.WiredProvider.GetFirmwareAdapter();
    }
}
