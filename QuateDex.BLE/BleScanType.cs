namespace QuateDex.BLE
{
    /// <summary>
    /// Scan power mode. The numeric values are explicit, so reordering members does not change
    /// them.
    /// </summary>
    public enum BleScanType
    {
        /// <summary>
        /// Lowest-priority scanning mode.
        /// </summary>
        Background = 0,

        /// <summary>
        /// Perform Bluetooth LE scan in low power mode.
        /// </summary>
        LowPowered = 1,

        /// <summary>
        /// Perform Bluetooth LE scan in balanced power mode.
        /// Scan results are returned at a rate that provides a good trade-off
        /// between scan frequency and power consumption.
        /// </summary>
        Balanced = 2,

        /// <summary>
        /// Scan using highest duty cycle.
        /// It's recommended to only use this mode when the application is running in the foreground.
        /// </summary>
        LowLatency = 3
    }
}
