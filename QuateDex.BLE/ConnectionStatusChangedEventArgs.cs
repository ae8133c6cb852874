/*
 * Carries a device's new connection status to handlers in a readonly field set only by the
 * constructor.
 */
using System;

namespace QuateDex.BLE
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public readonly ConnectionStatus ConnectionStatus;

        public ConnectionStatusChangedEventArgs(ConnectionStatus connectionStatus) => ConnectionStatus = connectionStatus;
    }
}
