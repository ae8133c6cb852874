/*
 * Lists the states of a device connection, from Disconnected to Connected.
 */
namespace QuateDex.BLE
{
    public enum ConnectionStatus
    {
        Disconnected,
        Disconnecting,
        Connecting,
        Connected
    }
}
