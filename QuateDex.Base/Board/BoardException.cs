using System;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// A board refused or could not serve a request.
    /// </summary>
    public class BoardException : Exception
    {
        public BoardException(string message)
            : base(message)
        {
        }
    }
}
