/*
 * Exception type for Bluetooth LE failures, with the three usual Exception constructors passed to
 * the base.
 */
using System;

namespace QuateDex.BLE
{
    public class BleException : Exception
    {
        public BleException() { }
        public BleException(string message) : base(message) { }
        public BleException(string message, Exception inner) : base(message, inner) { }
    }
}
