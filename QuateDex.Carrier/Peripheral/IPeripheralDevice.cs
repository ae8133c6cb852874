/*
 * Contract for a peripheral wrapper that exposes its BLE device and supports property-change
 * notification and disposal.
 */
using System;
using System.ComponentModel;
using QuateDex.BLE;
using QuateDex.Base.Peripheral;

namespace QuateDex.Carrier.Peripheral
{
	internal interface IPeripheralDevice: IPeripheralBase, INotifyPropertyChanged, IDisposable
	{
		IDevice Device { get; }
	}
}
