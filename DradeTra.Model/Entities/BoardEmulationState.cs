/*
 * Emulation state of a board: Disabled, Mixed or Enabled.
 */
namespace DradeTra.Model.Entities
{
	public enum BoardEmulationState
	{
		Disabled,
		Mixed,
		Enabled
    }
}
