/*
 * Carries a stream's float array sample; the array reference is stored as passed, so later writes
 * to it show here.
 */
namespace QuateDex.Base.Board
{
    /// <summary>
    /// Stream sample carrying one sequence.
    /// </summary>
    public class BoardFloatSequenceEventArgs : BoardStreamEventArgs
    {
        public float[] Value { get; }

        public BoardFloatSequenceEventArgs(BoardStreamType streamType, float[] value)
            : base(streamType)
        {
            Value = value;
        }
    }
}
