/*
 * Wraps changed characteristic bytes; the constructor stores the given array itself, without
 * copying it.
 */
using System;

namespace QuateDex.BLE
{
    public class CharacteristicValueChangedEventArgs : EventArgs
    {
        public byte[] Value { private set; get; }
        public CharacteristicValueChangedEventArgs(byte[] value)
        {
            Value = value;
        }
    }
}
