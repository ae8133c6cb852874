/*
 * Handler signature for device discovery and disappearance events raised by an adapter.
 */
namespace QuateDex.BLE
{
    public delegate void DevicesChangedEventHandler(IAdapter sender, DevicesEventArgs e);
}
