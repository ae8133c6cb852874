/*
 * Lists the states a Bluetooth adapter can report, from Unknown through PoweredOn.
 */
namespace QuateDex.BLE
{
    public enum AdapterStatus
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }

}
