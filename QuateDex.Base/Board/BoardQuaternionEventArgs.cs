/*
 * Pairs one orientation quaternion sample with its stream type; Quaternionf is a struct, so Value
 * holds its own copy.
 */
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Stream sample carrying one quaternion.
    /// </summary>
    public class BoardQuaternionEventArgs : BoardStreamEventArgs
    {
        public Quaternionf Value { get; }

        public BoardQuaternionEventArgs(BoardStreamType streamType, Quaternionf value)
            : base(streamType)
        {
            Value = value;
        }
    }
}
