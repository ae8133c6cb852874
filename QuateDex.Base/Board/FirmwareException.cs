using System;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// The board's firmware cannot be used, e.g. it is older than the minimum supported version.
    /// </summary>
    public class FirmwareException : Exception
    {
        public FirmwareException(string message)
            : base(message)
        {
        }
    }
}
