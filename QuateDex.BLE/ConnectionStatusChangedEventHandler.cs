/*
 * Handler signature for connection status events, passing the device and its new status.
 */
namespace QuateDex.BLE
{
    public delegate void ConnectionStatusChangedEventHandler(IDevice sender, ConnectionStatusChangedEventArgs e);
}
