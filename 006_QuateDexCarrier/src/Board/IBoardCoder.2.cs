namespace QuateDex.Carrier.Board
{
	/// <summary>
	/// Converts a register value to and from its wire bytes, without the register name prefix.
	/// </summary>
	internal interface IBoardCoder<T>
	{
		T Decode(byte[] bytes);
		
		byte[] Encode(T value);
	}
}
