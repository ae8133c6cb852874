/*
 * Implements the four provider interfaces Package takes from one object. The adapters return fixed
 * centrals: a ReportingCentral for boards and separate wired stubs for firmware and bootloader.
 * Paths resolve under Folder, and each logger request gets a new DummyLogger.
 */
using System;
using System.IO;
using DradeTra.Model;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Peripheral.Wired.Stub;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// What a host hands to Package: the board central, stub wired centrals, a local folder and a
    /// silent logger.
    /// </summary>
    public sealed class TestHost : IBoardProvider, IWiredProvider, IFileManager, ILoggerProvider
    {
        /// <summary>
        /// Tests reach this central as fx.Host.BoardCentral to report boards and read its
        /// peripherals.
        /// </summary>
        public readonly ReportingCentral BoardCentral = new ReportingCentral();
        public readonly IPeripheralCentral FirmwareCentral = new WiredPeripheralCentralStub();
        public readonly IPeripheralCentral BootloaderCentral = new WiredPeripheralCentralStub();
        public readonly string Folder;

        public TestHost(string folder)
        {
            Folder = folder;
        }

        public IPeripheralCentral GetBoardAdapter() => BoardCentral;
        public IPeripheralCentral GetFirmwareAdapter() => FirmwareCentral;
        public IPeripheralCentral GetBootloaderAdapter() => BootloaderCentral;
        /// <summary>
        /// Video paths resolve under a "video" subfolder of Folder.
        /// </summary>
        public Uri GetVideoUri(string path) => new Uri(Path.Combine(Folder, "video", path));
        public Uri GetLocalUri(string path) => new Uri(Path.Combine(Folder, path));
        public ILogger GetLogger(string name) => new DummyLogger();
    }
}
