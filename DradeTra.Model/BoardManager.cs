/*
 * Hands out the board peripheral adapter, asking the board provider on Package afresh on each
 * call.
 */
using QuateDex.Base.Peripheral;

namespace DradeTra.Model
{
    static class BoardManager
    {
        public static IPeripheralCentral GetBoardCentral() => Package.BoardProvider.GetBoardAdapter();
    }
}
