/*
 * Holds the "UploadStatus" property name as a public static string, and an exception type for
 * wired devices that carries only a message.
 */
using System;
using System.Runtime.CompilerServices;
using QuateDex.Base.Core;

namespace QuateDex.Base.Peripheral.Wired
{
    public static class WiredBootloaderProperty
    {
        public static string UploadStatus = "UploadStatus";
    }
	/// <summary>
	/// Wired device exception
	/// </summary>
	public class WiredPeripheralException : Exception
	{
		public WiredPeripheralException(string message) : base(message) { }
	}
}
