/*
 * Handler signature for characteristic value changes; the sender is typed only as object.
 */
using System;

namespace QuateDex.BLE
{
    public delegate void CharacteristicValueChangeEventHandler(Object sender, CharacteristicValueChangedEventArgs args);
}
