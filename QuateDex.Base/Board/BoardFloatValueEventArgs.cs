namespace QuateDex.Base.Board
{
    /// <summary>
    /// Stream sample carrying one value.
    /// </summary>
    public class BoardFloatValueEventArgs : BoardStreamEventArgs
    {
        public float Value { get; }

        public BoardFloatValueEventArgs(BoardStreamType streamType, float value)
            : base(streamType)
        {
            Value = value;
        }
    }
}
