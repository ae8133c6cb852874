/*
 * String constants whose values each equal their own identifier, giving one shared spelling for
 * board setting names. Most match an IBoardPeripheral member name exactly, while SensorDescriptor,
 * MouseMotionLink, JoystickMotionLink, AccelTrigger and InputAxisInfo are singular where the
 * interface exposes plural lists or grids. Because these are const, each value is copied into
 * calling assemblies at compile time, so changing a string means rebuilding those callers.
 */
namespace QuateDex.Base.Board
{
    public static class BoardProperty
    {
        public const string BatteryLevel = "BatteryLevel";

        public const string BatteryVoltage = "BatteryVoltage";

        public const string Temperature = "Temperature";

        public const string FirmwareVersion = "FirmwareVersion";

        public const string SerialNumber = "SerialNumber";

        public const string SensorDescriptor = "SensorDescriptor";

        public const string MagnetismUsed = "MagnetismUsed";

        public const string AutoGyroBiasUsed = "AutoGyroBiasUsed";

        public const string AutoGyroBiasTared = "AutoGyroBiasTared";

        public const string StreamTimeslots = "StreamTimeslots";

        public const string IndicatorColor = "IndicatorColor";

        public const string UserInfo = "UserInfo";

        public const string MagnetometerCalibration = "MagnetometerCalibration";

        public const string AccelerometerCalibration = "AccelerometerCalibration";

        public const string GyroCalibration = "GyroCalibration";

        public const string ImuConfig = "ImuConfig";

        public const string EmulationState = "EmulationState";

        public const string AutoSleepDisabled = "AutoSleepDisabled";

        public const string EmulationModes = "EmulationModes";

        public const string SensorTrigger = "SensorTrigger";

        public const string MouseMotionLink = "MouseMotionLink";

        public const string JoystickMotionLink = "JoystickMotionLink";

        public const string AccelAxisInfo = "AccelAxisInfo";

        public const string AccelTrigger = "AccelTrigger";

        public const string InputAxisInfo = "InputAxisInfo";

        public const string TurnTrigger = "TurnTrigger";

        public const string BarometerTrigger = "BarometerTrigger";


        /// <summary>
        /// SensorsState is also the name of a BoardStreamType member, so this string equals that
        /// enum value's ToString output.
        /// </summary>
        public const string SensorsState = "SensorsState";
    }
}
