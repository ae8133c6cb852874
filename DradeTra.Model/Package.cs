/*
 * Holds the shared providers and settings that the model's static helpers read on every call. The
 * provider properties start out null and must be assigned before any helper runs; otherwise the
 * forwarding methods fail with a NullReferenceException. The three internal adapter methods pass
 * straight through to the board or wired provider and cache nothing.
 */
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;

namespace DradeTra.Model
{
    public static class Package
    {
        public static IBoardProvider BoardProvider { get; set; }
        public static IWiredProvider WiredProvider { get; set; }
      public static IFileManager FileManager { get; set; }

      public static ILoggerProvider LoggerProvider { get; set; }

        public static bool IsDesignMode { get; set; }

        /// <summary>
        /// Address the update check asks for the product list; read each time the check runs.
        /// </summary>
        public static string UpdateAddress { get; set; } = "https://www.updates.example/wp-json/info/v1/versions";

        internal static IPeripheralCentral GetBoardAdapter()
        {
            return BoardProvider.GetBoardAdapter();
        }

        /// <summary>
        /// Both this method and GetBootloaderCentral depend on WiredProvider, while GetBoardAdapter
        /// depends on BoardProvider.
        /// </summary>
        internal static IPeripheralCentral GetFirmwareAdapter()
        {
            return WiredProvider.GetFirmwareAdapter();
        }

        internal static IPeripheralCentral GetBootloaderCentral()
        {
            return WiredProvider.GetBootloaderAdapter();
        }
    }
}
