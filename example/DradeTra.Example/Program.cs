using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DradeTra.Model;
using DradeTra.Model.Entities;
using DradeTra.VM.Base;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Peripheral.Wired.Stub;
using QuateDex.BLE.Winapi;
using QuateDex.Carrier;
using QuateDex.Stubs.BoardDevice;

namespace DradeTra.Example
{
    /// <summary>
    /// Does the host application's part: sets the providers, creates the suite and the view models, pairs the
    /// boards it finds and prints what the board screen shows.
    /// Usage: DradeTra.Example DATA_FOLDER [UPDATE_ADDRESS]; the update address may also come from
    /// DRADETRA_UPDATE_ADDRESS.
    /// </summary>
    public sealed class Program : IBoardProvider, IWiredProvider, IFileManager, ILoggerProvider, ILogger, IImageFetcher<string>
    {
        /// <summary>
        /// Runs the host on the main thread with a context that, as a UI thread's does, runs posted work there
        /// one item at a time.
        /// </summary>
        public static int Main(string[] args)
        {
            var context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            // RunAsync runs synchronously up to its first await. Because the context is already
            // set, each continuation after that is posted to the queue pumped below.
            var run = RunAsync(args);
            // Closes the queue once RunAsync finishes, whether it returns or throws. This runs on
            // the thread pool, so it does not wait behind the blocked main thread.
            run.ContinueWith(x => context.Complete(), TaskScheduler.Default);
            // Blocks here, running posted callbacks in order until Complete is called. RunAsync's
            // continuations execute inside this loop.
            context.RunPosted();
            // The task has finished by now, so this does not block. An exception from RunAsync is
            // rethrown here unwrapped, not as an AggregateException.
            return run.GetAwaiter().GetResult();
        }

        private static async Task<int> RunAsync(string[] args)
        {
            // A relative argument is resolved against the current directory. With no argument the
            // folder is "data".
            var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            Directory.CreateDirectory(dataFolder);
            var host = new Program(dataFolder);
            // Set before the adapter search and the central are created, so those steps can
            // already log through the host.
            DradeTra.Model.Package.LoggerProvider = host;
            QuateDex.Carrier.Package.LoggerProvider = host;
            QuateDex.BLE.Winapi.Package.LoggerProvider = host;

            var adapter = new AdapterScanner().FindAdapter();
            if (adapter == null)
            {
                Console.WriteLine("No Windows Bluetooth adapter: using the board stand-in with two boards");
                adapter = new BoardAdapterStub(
                    new BoardDeviceStub("RalberelGlove 1", "191", "SN-0001"),
                    new BoardDeviceStub("RalberelGlove 2", "191", "SN-0002"));
            }
            // Assigned before the host is registered as BoardProvider, so GetBoardAdapter returns
            // this central rather than null once the model can ask for it.
            host.boardCentral = new BoardFactory(adapter).GetBoardCentral();
            DradeTra.Model.Package.BoardProvider = host;
            DradeTra.Model.Package.WiredProvider = host;
            DradeTra.Model.Package.FileManager = host;

            var menu = new MainMenuModel<string>(BoardSuite.Suite, host);
            Console.WriteLine($"{menu.ProductName} {menu.ProductVersion}, data folder {dataFolder}");
            foreach (var item in menu.Items)
            {
                Console.WriteLine($"[{item.Title}] scanning");
                item.ScanCommand.Execute(null);
                // Waits up to 3 s for either outcome: the slot paired again on its own, or an
                // unpaired board showed up nearby.
                await Until(() => item.Board.Status is BoardItemStatus.Working || FreeBoard(item) != null, 3000);
                // A board is chosen and paired only when the slot did not reach Working by itself.
                if (!(item.Board.Status is BoardItemStatus.Working))
                {
                    var peripheral = FreeBoard(item);
                    if (peripheral == null)
                    {
                        Console.WriteLine($"[{item.Title}] no free board nearby");
                        continue;
                    }
                    item.Peripheral = peripheral;
                    Console.WriteLine($"[{item.Title}] pairing {peripheral.Name}");
                    item.Pairing.Command.Execute(null);
                }
                else
                {
                    Console.WriteLine($"[{item.Title}] paired again from the saved settings");
                }
                // Allows 20 s for pairing. If the status never reaches Working, the loop still
                // prints whatever status it has.
                await Until(() => item.Board.Status is BoardItemStatus.Working, 20000);
                // Lets the item's own updates, posted to this thread, run before it is printed.
                await Task.Delay(100);
                Console.WriteLine($"[{item.Title}] status {item.Board.Status.GetType().Name}");
                foreach (var paragraph in item.BaseInfo)
                {
                    Console.WriteLine($"[{item.Title}]   {paragraph.Title}: {paragraph.Detail}");
                }
            }

            // The second command-line argument takes precedence over the environment variable.
            var updateAddress = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("DRADETRA_UPDATE_ADDRESS");
            if (!string.IsNullOrEmpty(updateAddress))
            {
                DradeTra.Model.Package.UpdateAddress = updateAddress;
                var products = BoardSuite.Suite.RemoteProducts;
                await BoardSuite.Suite.UpdateRemoteProductsAsync();
                // Waits up to 3 s for either product to arrive. If neither does, both are printed
                // as "none".
                await Until(() => products.Suite != null || products.Firmware != null, 3000);
                Console.WriteLine($"Update check: suite {products.Suite?.Version ?? "none"}, firmware {products.Firmware?.Version ?? "none"}");
            }

            BoardSuite.Suite.OnDeactivated();
            BoardSuite.Suite.StopScan();
            Console.WriteLine("Pairings saved; done");
            return 0;
        }

        /// <summary>
        /// The first nearby board that no slot has paired.
        /// </summary>
        private static IPeripheralBase FreeBoard(BoardItemModel<string> item) =>
            item.NearbyPeripherals?.OfType<IBoardPeripheral>().FirstOrDefault(x => !BoardSuite.Suite.IsBoardPeripheralPaired(x));

        /// <summary>
        /// Checks the condition before each 50 ms delay and counts the delays requested, not the
        /// real time, so the actual wait can run longer. With 3000 it waits through at most 60
        /// delays. It reports nothing, so callers test the condition again.
        /// </summary>
        private static async Task Until(Func<bool> condition, int timeoutMs)
        {
            for (var waited = 0; !condition() && waited < timeoutMs; waited += 50)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Only Post is overridden. Send keeps the base behaviour and runs the callback at once on
        /// the calling thread.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            /// <summary>
            /// BlockingCollection defaults to a ConcurrentQueue, so callbacks run in the order they
            /// were posted.
            /// </summary>
            private readonly BlockingCollection<(SendOrPostCallback, object)> posted = new BlockingCollection<(SendOrPostCallback, object)>();

            /// <summary>
            /// After Complete, Add throws InvalidOperationException, so a Post made then is not
            /// queued.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => posted.Add((d, state));

            public void Complete() => posted.CompleteAdding();

            public void RunPosted()
            {
                // Waits while the queue is empty. The loop ends only when adding is complete and
                // every queued callback has run.
                foreach (var (callback, state) in posted.GetConsumingEnumerable())
                {
                    callback(state);
                }
            }
        }

        private Program(string dataFolder) => this.dataFolder = dataFolder;

        public IPeripheralCentral GetBoardAdapter() => boardCentral;
        public IPeripheralCentral GetFirmwareAdapter() => firmwareCentral;
        public IPeripheralCentral GetBootloaderAdapter() => bootloaderCentral;
        public Uri GetVideoUri(string path) => new Uri(Path.Combine(dataFolder, "video", path));
        public Uri GetLocalUri(string path) => new Uri(Path.Combine(dataFolder, path));
        /// <summary>
        /// Every name shares this console logger, which prefixes the level. Debug and Trace are
        /// dropped.
        /// </summary>
        public ILogger GetLogger(string name) => this;
        public void Error(string message) => Console.WriteLine("error: " + message);
        public void Warning(string message) => Console.WriteLine("warning: " + message);
        public void Info(string message) => Console.WriteLine("info: " + message);
        public void Debug(string message) { }
        public void Trace(string message) { }
        public string GetImage(ImageName name) => name.GetPreferredName();
        /// <summary>
        /// The colour is ignored, and the preferred name is returned as with the plain overload.
        /// </summary>
        public string GetImage(ImageName name, Rgba color) => name.GetPreferredName();

        private readonly string dataFolder;
        /// <summary>
        /// Each host creates its own two wired stubs, which the providers above hand out on every
        /// call.
        /// </summary>
        private readonly IPeripheralCentral firmwareCentral = new WiredPeripheralCentralStub();
        private readonly IPeripheralCentral bootloaderCentral = new WiredPeripheralCentralStub();
        private IPeripheralCentral boardCentral;
    }
}
