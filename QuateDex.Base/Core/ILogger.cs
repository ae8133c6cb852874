/*
 * Logging contract with five levels, from Error down to Trace, each taking one message string.
 */
namespace QuateDex.Base.Core
{
    public interface ILogger
    {
        void Error(string message);
        void Warning(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
    }
}
