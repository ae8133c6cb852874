namespace QuateDex.Base.BoardSetup
{
    using System;

    /// <summary>
    /// Exception raised while reading a setup component.
    /// </summary>
    public class BoardsDocException : Exception
    {
        /// <summary>
        /// Create a new BoardsDocException.
        /// </summary>
        /// <param name="component">The component we were trying to setup.</param>
        /// <param name="inner">The inner exception that was the cause of this exception.</param>
        public BoardsDocException(BoardsDocComponent component, Exception inner)
            : base($"Error while reading setup {component}", inner)
        {
        }
    }
}
