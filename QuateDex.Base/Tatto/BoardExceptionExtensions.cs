using QuateDex.Base.Core;
using System;

namespace QuateDex.Base.Tatto
{
    public static class BoardExceptionExtensions
    {
        public const int Domain = 13;

        /// <summary>
        /// Wraps the exception in a TattoException, kept as inner, when its Domain is 13; any other
        /// domain returns it unchanged.
        /// </summary>
        public static Exception GetKnownException(this DomainException exception)
        {
            switch (exception.Domain)
            {
                case Domain:
                    return new TattoException(exception.Message, exception);
                default:
                    return exception;
            }
        }
    }
}
