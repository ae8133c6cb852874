/*
 * TraceMessage returns only the exception's Message, without stack trace or inner exception text.
 */
using System;

namespace QuateDex.Base.Core
{
    public static class ExceptionExtensions
    {
        public static string TraceMessage(this Exception ex)
        {
            return ex.Message;
        }
    }
}
