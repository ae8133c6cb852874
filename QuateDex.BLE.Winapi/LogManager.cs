using QuateDex.Base.Core;

using System.IO;
using System.Runtime.CompilerServices;

namespace QuateDex.BLE.Winapi
{
    /// <summary>
    /// Log manager
    /// </summary>
    internal static class LogManager
    {
        /// <summary>
        /// Get logger for current class
        /// </summary>
        /// <param name="sourceFile">Source file</param>
        /// <returns>Logger</returns>
        public static ILogger GetCurrentClassLogger([CallerFilePath]string sourceFile = "")
        {
            // The class name is the file name of the caller's source file, without its extension.
            var className = Path.GetFileNameWithoutExtension(sourceFile);
            // With no provider, or when the provider returns null, a DummyLogger is returned, so
            // callers never receive null.
            return Package.LoggerProvider?.GetLogger(className) ?? new DummyLogger();
        }
    }

    /// <summary>
    /// Package prerequisites
    /// </summary>
    public static class Package
    {
        /// <summary>
        /// Logger factory
        /// </summary>
        public static ILoggerProvider LoggerProvider { get; set; }
    }
}
