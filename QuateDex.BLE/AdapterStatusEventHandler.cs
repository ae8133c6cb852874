/*
 * Handler signature for adapter status events, passing the adapter and its status.
 */
namespace QuateDex.BLE
{
    public delegate void AdapterStatusEventHandler(IAdapter sender, AdapterStatusEventArgs e);
}
