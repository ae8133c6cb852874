/*
 * Contract for building a peripheral from a BLE device and for stating which CollectingProperties
 * it requires.
 */
using QuateDex.BLE;

namespace QuateDex.Carrier.Peripheral
{
	internal interface IPeripheralFactory
	{
		CollectingProperties RequiredProperties { get; }
		
		IPeripheralDevice GetPeripheral(IDevice device);
	}
}
