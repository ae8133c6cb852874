/*
 * Supplies an ILogger for a given name.
 */
namespace QuateDex.Base.Core
{
    public interface ILoggerProvider
    {
        ILogger GetLogger(string name);
    }
}
