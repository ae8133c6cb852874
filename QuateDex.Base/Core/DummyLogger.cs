namespace QuateDex.Base.Core
{
    /// <summary>
    /// Logger that discards every message, used when no logger provider is set.
    /// </summary>
    public sealed class DummyLogger : ILogger
    {
        public void Error(string message)
        {
        }

        public void Warning(string message)
        {
        }

        public void Info(string message)
        {
        }

        public void Debug(string message)
        {
        }

        public void Trace(string message)
        {
        }
    }
}
