/*
 * Signature for handlers of IBoardPeripheral.StreamReceived, carrying BoardStreamEventArgs.
 */
namespace QuateDex.Base.Board
{
    public delegate void BoardStreamEventHandler(object sender, BoardStreamEventArgs e);
}
