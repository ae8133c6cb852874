/*
 * Supplies the Guids of the battery-level characteristic and of four custom board characteristics,
 * each custom one made by putting a 16-bit short id into one fixed 128-bit base.
 */
using System;
using QuateDex.BLE;


namespace QuateDex.Carrier.Board
{
	internal static class BoardCharacteristicUuids
	{		
		public static Guid BatteryLevel { get { return GuidConverter.GetBLEGuid(0x2A19); } }
		
		//custom device
		public static Guid WriteRequest { get { return ConvertShortIdToUuid(0xF001); } }
		public static Guid ReadResponse { get { return ConvertShortIdToUuid(0xF002); } }
		public static Guid SubscribedData { get { return ConvertShortIdToUuid(0xF003); } }
		public static Guid PropertyChange { get { return ConvertShortIdToUuid(0xF004); } }
		
		private static Guid ConvertShortIdToUuid(ushort shortId)
		{
			var idBytes = BitConverter.GetBytes(shortId);
			
			// On little-endian hosts the short id fills the low half of the Guid's first four-byte
			// field, so 0xF001 gives 0000F001-3333-ACDA-0000-FF522EE73921.
			return new Guid(new byte[] { idBytes[0], idBytes[1], 0x00, 0x00, 0x33, 0x33, 0xDA, 0xAC, 0x00, 0x00, 0xFF, 0x52, 0x2E, 0xE7, 0x39, 0x21 });
		}
	}
}
