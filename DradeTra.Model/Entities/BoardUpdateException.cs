/*
 * An exception type whose only constructor passes a message to Exception.
 */
using System;

namespace DradeTra.Model.Entities
{
    public sealed class BoardUpdateException : Exception
    {
        public BoardUpdateException(string message) : base(message) { }
    }
}
