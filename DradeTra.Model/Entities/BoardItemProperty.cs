/*
 * String constants naming board item properties. Each value equals its field name except
 * AccelSetup, whose value is AccelerationSetup.
 */
namespace DradeTra.Model.Entities
{
	public static class BoardItemProperty
	{
		public const string Status = "Status";
		public const string EmulationState = "EmulationState";
		public const string EmulationModes = "EmulationModes";
		public const string MagnetismUsed = "MagnetismUsed";
		public const string UserInfo = "UserInfo";
		public const string ImuConfig = "ImuConfig";
		public const string BatteryLevel = "BatteryLevel";
		public const string SerialNumber = "SerialNumber";
		public const string FirmwareVersion = "FirmwareVersion";
		public const string Temperature = "Temperature";
		public const string Peripheral = "Peripheral";
		public const string MouseSetup = "MouseSetup";
		public const string JoystickSetup = "JoystickSetup";
		public const string FingerSetup = "FingerSetup";
		public const string InputAxisSetup = "InputAxisSetup";
		/// <summary>
		/// Code that matches on strings must use AccelerationSetup, not the field name.
		/// </summary>
		public const string AccelSetup = "AccelerationSetup";
		public const string BarometerSetup = "BarometerSetup";
		public const string IsSetupChanged = "IsSetupChanged";
		public const string MagneticOrientation = "MagneticOrientation";
    }
}
