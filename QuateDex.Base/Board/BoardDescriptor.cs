namespace QuateDex.Base.Board
{
    /// <summary>
    /// Fixed capacities of the board: sensors, links, axes and trigger slots.
    /// </summary>
    public static class BoardDescriptor
    {
        /// <summary>
        /// External sensor slots, two (pressure and bending) per finger.
        /// </summary>
        public const int SensorsCount = 10;

        /// <summary>
        /// Trigger slots per sensor: primary and secondary.
        /// </summary>
        public const int SensorTriggersCount = 2;

        /// <summary>
        /// One link per mouse axis: horizontal, vertical and wheel.
        /// </summary>
        public const int MouseMotionLinksCount = 3;

        /// <summary>
        /// One link per joystick axis: X, Y, Z and their rotations.
        /// </summary>
        public const int JoystickMotionLinksCount = 6;

        /// <summary>
        /// Two links (both directions) for each of the three accelerometer axes.
        /// </summary>
        public const int AccelAxisCount = 6;

        public const int AccelTriggersCount = 2;

        /// <summary>
        /// Input axes turned by rotating the board.
        /// </summary>
        public const int TurnAxisCount = 3;

        public const int InputAxisTriggersCount = 2;

        public const int BarometerTriggersCount = 6;

        /// <summary>
        /// Oldest firmware build the application works with.
        /// </summary>
        public const int MinimumFirmwareVersion = 170;
    }
}
