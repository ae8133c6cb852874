using System;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// A stream sample from the board; the derived class carries its value.
    /// </summary>
    public class BoardStreamEventArgs : EventArgs
    {
        public BoardStreamType StreamType { get; }

        public BoardStreamEventArgs(BoardStreamType streamType)
        {
            StreamType = streamType;
        }
    }
}
