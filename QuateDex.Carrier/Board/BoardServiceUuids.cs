/*
 * Exposes the custom board service Guid and the standard battery service Guid, plus a list that
 * holds only the board service and is built anew on each access.
 */
using System;
using System.Collections.Generic;
using QuateDex.BLE;


namespace QuateDex.Carrier.Board
{
	internal static class BoardServiceUuids
	{
		//custom device
		public static Guid Board { get { return new Guid("0000FF05-3333-ACDA-0000-FF522EE73921"); } }
		
		public static Guid Battery { get { return GuidConverter.GetBLEGuid(0x180F); } }
		
		public static List<Guid> ServiceUuids { get { return new List<Guid> { Board }; } }
	}
}
