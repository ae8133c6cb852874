/*
 * Supplies the board's peripheral central adapter through GetBoardAdapter.
 */
using QuateDex.Base.Peripheral;

namespace DradeTra.Model
{
	public interface IBoardProvider
	{
		IPeripheralCentral GetBoardAdapter();
	}
}
