/*
 * Flags naming peripheral data to gather, with Services as the only non-empty flag.
 */
using System;

namespace QuateDex.Carrier.Peripheral
{
	[Flags]
	internal enum CollectingProperties: int
	{
		Empty    = 0,
		Services = 1 << 0,
	}
}
