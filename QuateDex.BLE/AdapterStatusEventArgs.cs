/*
 * Carries an adapter status to event handlers in a readonly field set once.
 */
using System;

namespace QuateDex.BLE
{
    public class AdapterStatusEventArgs : EventArgs
    {
        public readonly AdapterStatus AdapterStatus;

        public AdapterStatusEventArgs(AdapterStatus adapterStatus) => AdapterStatus = adapterStatus;
    }
}
