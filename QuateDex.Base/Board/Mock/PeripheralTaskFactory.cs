namespace QuateDex.Base.Board.Mock
{
    using System.Threading.Tasks;

    /// <summary>
    /// Remote Board time delay factory.
    /// </summary>
    internal static class PeripheralTaskFactory
    {
        /// <summary>
        /// Create artificial delay for the mock remote board.
        /// </summary>
        /// <returns>A delay task.</returns>
        public static Task BoardDelay()
        {
            // Each mock register access waits 64 ms, so callers see board-like latency instead of
            // completing synchronously.
            return Task.Delay(64);
        }
    }
}
