/*
 * Declares P/Invoke entry points into the Windows Bluetooth LE GATT library, plus helpers for
 * interface and attribute UUIDs. Every import returns the native int result and records the last
 * error, which callers compare against Win32Error values or HR conversions. Characteristic uses
 * the query calls in two steps: first with a zero count and no buffer to learn the needed size,
 * then again with a buffer of that size. Event registration hands native code a delegate, so the
 * caller has to keep that delegate referenced for as long as the registration lasts.
 * Characteristic does this with its valueCallback field.
 */
using System;
using System.Runtime.InteropServices;

namespace QuateDex.BLE.Winapi
{
    internal static class BluetoothApis
	{
		/// <summary>
		/// Adapter passes this to DevicesList.PresentInterface to enumerate present interfaces.
		/// Because the property is expression-bodied, each access parses the string into a new
		/// Guid.
		/// </summary>
		public static Guid BluetoothInterfaceUuid => new Guid("781aee18-7733-4ce4-add0-91f41c67b592");

		/// <summary>
		/// Short 16-bit style UUIDs are expanded through GuidConverter.GetBLEGuid, and long UUIDs
		/// are returned unchanged. Characteristic and Descriptor set their Uuid from this.
		/// </summary>
		public static Guid GetGuid(BTH_LE_UUID uuid)
		{
			if (uuid.IsShortUuid) return GuidConverter.GetBLEGuid(uuid.ShortUuid);
			return uuid.LongUuid;
		}

		/// <summary>
		/// Every import below loads this library by file name.
		/// </summary>
		private const string LibName = "BluetoothApis.dll";
		/// <summary>
		/// A single character-set setting is shared by all imports.
		/// </summary>
		private const CharSet LibCharSet = CharSet.Auto;

		//https://docs.microsoft.com/en-us/windows/win32/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattgetservices
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetServices(IntPtr hDevice, UInt16 servicesBufferCount, [In, Out] BTH_LE_GATT_SERVICE[] servicesBuffer, [Out] out UInt16 servicesBufferActual, BluetoothGattFlag flags);

		//https://docs.microsoft.com/ru-ru/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattgetcharacteristics
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetCharacteristics(IntPtr hDevice, ref BTH_LE_GATT_SERVICE service, UInt16 characteristicsBufferCount, [In, Out] BTH_LE_GATT_CHARACTERISTIC[] characteristicsBuffer, [Out] out UInt16 characteristicsBufferCountActual, BluetoothGattFlag flags);

		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattgetdescriptors
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetDescriptors(IntPtr hDevice, ref BTH_LE_GATT_CHARACTERISTIC characteristic, UInt16 descriptorsBufferCount, [In, Out] BTH_LE_GATT_DESCRIPTOR[] descriptorsBuffer, [Out] out UInt16 descriptorsBufferCountActual, BluetoothGattFlag flags);

		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgatt
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetDescriptorValue(IntPtr hDevice, ref BTH_LE_GATT_DESCRIPTOR descriptor, UInt32 valueSize, IntPtr value, [Out] out UInt16 valueSizeRequired, BluetoothGattFlag flags);

		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattsetdescriptorvalue
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTSetDescriptorValue(IntPtr hDevice, ref BTH_LE_GATT_DESCRIPTOR descriptor, IntPtr value, BluetoothGattFlag flags);

		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattregisterevent
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTRegisterEvent(IntPtr hDevice, BTH_LE_GATT_EVENT_TYPE eventType, IntPtr eventParameterIn, PFNBLUETOOTH_GATT_EVENT_CALLBACK callback, IntPtr callbackContext, [Out] out IntPtr eventHandle, BluetoothGattFlag flags);

		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattunregisterevent
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTUnregisterEvent(IntPtr eventHandle, BluetoothGattFlag flags);
		
		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattgetcharacteristicvalue
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetCharacteristicValue(IntPtr hDevice, ref BTH_LE_GATT_CHARACTERISTIC characteristic, UInt32 characteristicValueDataSize, ref BTH_LE_GATT_CHARACTERISTIC_VALUE value, [Out] out UInt16 characteristicValueSizeRequired, BluetoothGattFlag flags);
		/// <summary>
		/// The IntPtr overload lets ReadValue pass IntPtr.Zero with size 0 to query the required
		/// byte count, then pass an unmanaged buffer of that size. The ref-struct overload above
		/// can neither pass a null buffer nor hold a payload longer than its one Data byte.
		/// </summary>
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTGetCharacteristicValue(IntPtr hDevice, ref BTH_LE_GATT_CHARACTERISTIC characteristic, UInt32 characteristicValueDataSize, IntPtr value, [Out] out UInt16 characteristicValueSizeRequired, BluetoothGattFlag flags);
		
		//https://docs.microsoft.com/en-us/windows/desktop/api/bluetoothleapis/nf-bluetoothleapis-bluetoothgattsetcharacteristicvalue
		//https://docs.microsoft.com/ru-ru/windows/win32/api/bluetoothleapis/ns-bluetoothleapis-bth_le_gatt_reliable_write_context
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTSetCharacteristicValue(IntPtr hDevice, ref BTH_LE_GATT_CHARACTERISTIC characteristic, IntPtr value, UInt64 reliableWriteContext, BluetoothGattFlag flags);
		/// <summary>
		/// Begin returns a context value that SetCharacteristicValue accepts in place of 0, and End
		/// and Abort take that same context. Characteristic.WriteValue passes 0, so its writes use
		/// no such context.
		/// </summary>
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTBeginReliableWrite(IntPtr hDevice, out UInt64 reliableWriteContext, BluetoothGattFlag flags);
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTEndReliableWrite(IntPtr hDevice, UInt64 reliableWriteContext, BluetoothGattFlag flags);
		[DllImport(LibName, CharSet = LibCharSet, SetLastError = true)]
		public static extern int BluetoothGATTAbortReliableWrite(IntPtr hDevice, UInt64 reliableWriteContext, BluetoothGattFlag flags);
	}
}
