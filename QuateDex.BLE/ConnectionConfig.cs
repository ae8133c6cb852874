/*
 * Options for connecting to a device; AutoConnect defaults to false.
 */
namespace QuateDex.BLE
{
    public class ConnectionConfig
    {
        public bool AutoConnect { set; get; } = false;
    }
}
