/*
 * Declares an exception carrying a message and an optional cause.
 */
namespace QuateDex.Base.Tatto
{
    using System;

    public class TattoException : Exception
    {
        public TattoException(string message)
            : base(message) { }

        /// <summary>
        /// Wraps a caught exception as InnerException.
        /// </summary>
        public TattoException(string message, Exception inner)
            : base(message, inner) { }
    }
}
