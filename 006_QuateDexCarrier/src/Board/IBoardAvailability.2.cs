namespace QuateDex.Carrier.Board
{
	/// <summary>
	/// Firmware gate checked before every register access.
	/// </summary>
	internal interface IBoardAvailability
	{
		bool IsAvailable { get; }
	}
}
