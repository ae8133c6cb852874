/*
 * Pairs one three-component vector sample with the stream type it came from, which the base class
 * keeps for listeners.
 */
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Stream sample carrying one vector.
    /// </summary>
    public class BoardFloatVectorEventArgs : BoardStreamEventArgs
    {
        public Vector3f Value { get; }

        public BoardFloatVectorEventArgs(BoardStreamType streamType, Vector3f value)
            : base(streamType)
        {
            Value = value;
        }
    }
}
