using QuateDex.Base.Core;
using System;

namespace QuateDex.Base.Tatto
{
    public static class BoardExceptionExtensions
    {
        public const int Domain = 13;

        /// <summary>
        /// Wraps the exception in a TattoException, kept as inner, when Code is 13; any other code
        /// returns it unchanged.
        /// </summary>
        public static Exception GetKnownException(this DomainException exception)
        {
            switch (exception.Code)
            {
                case Domain:
                    return new TattoException(exception.Message, exception);
                default:
                    return exception;
            }
        }
    }
}
