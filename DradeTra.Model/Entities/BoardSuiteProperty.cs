/*
 * String constants for board suite property names; each value equals its field name.
 */
namespace DradeTra.Model.Entities
{
	public static class BoardSuiteProperty
	{
		public const string BoardPeripherals = "BoardPeripherals";
		public const string NearbyPeripherals = "NearbyPeripherals";
		public const string EmulationState = "EmulationState";
	}
}
