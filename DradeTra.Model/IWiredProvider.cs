/*
 * Supplies separate peripheral central adapters for firmware and for the bootloader.
 */
using QuateDex.Base.Peripheral;

namespace DradeTra.Model
{
	public interface IWiredProvider
	{
		IPeripheralCentral GetFirmwareAdapter();
		IPeripheralCentral GetBootloaderAdapter();
	}
}
