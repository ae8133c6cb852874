/*
 * Creates a logger named after the calling source file without its folder or extension, so a
 * caller in Foo.cs gets the logger "Foo".
 */
using System.IO;
using System.Runtime.CompilerServices;
using QuateDex.Base.Core;

namespace DradeTra.Model
{
    public static class LogManager
    {
        public static ILogger GetCurrentClassLogger([CallerFilePath] string sourceFile = "" ) => Package.LoggerProvider.GetLogger( Path.GetFileNameWithoutExtension(sourceFile) );
    }
}
