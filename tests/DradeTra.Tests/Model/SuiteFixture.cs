using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DradeTra.Model;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// Sets Package once for the process the way a host does, writes the settings file the suite
    /// reads at start, then creates BoardSuite.Suite. Slot 2 remembers the board Remembered, which is
    /// reported once the suite exists, so that slot restores it by itself; leave slot 2 alone.
    /// </summary>
    public sealed class SuiteFixture
    {
        private static readonly object gate = new object();
        private static TestHost host;

        public static IBoardPeripheral Remembered { get; private set; }

        /// <summary>
        /// The slots' statuses right after the suite was created.
        /// </summary>
        public static BoardItemStatus[] InitialStatuses { get; private set; }

        public TestHost Host => Init();
        public BoardSuite Suite => BoardSuite.Suite;
        public string SettingsPath => Path.Combine(Host.Folder, "UserSettings.keys");

        public SuiteFixture()
        {
            Init();
        }

        /// <summary>
        /// Safe to call from any test, any number of times.
        /// </summary>
        public static TestHost Init()
        {
            lock (gate)
            {
                if (host != null)
                    return host;
                // Every started mock board holds a pool thread for its stream loop.
                ThreadPool.GetMinThreads(out var workers, out var ports);
                ThreadPool.SetMinThreads(Math.Max(workers, 64), ports);
                // A space in the folder, as a user folder may have one.
                var folder = Path.Combine(Path.GetTempPath(), "DradeTra Tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                host = new TestHost(folder);
                Package.BoardProvider = host;
                Package.WiredProvider = host;
                Package.FileManager = host;
                Package.LoggerProvider = host;
                Package.IsDesignMode = false;

                Remembered = BoardProxy.Create("Remembered");
                File.WriteAllText(Path.Combine(folder, "UserSettings.keys"),
                    "LeftSensor.Peripheral=" + Uri.EscapeDataString(Remembered.Id) + "\n");
                StartSuite();
                InitialStatuses = BoardSuite.Suite.Boards.Select(b => b.Status).ToArray();
                host.BoardCentral.Report(Remembered);
                // Slots 0 and 1 start reading recording mock boards at once, so tests find them Working.
                for (var slot = 0; slot < 2; slot++)
                    _ = BoardSuite.Suite.Boards.ElementAt(slot).PairPeripheralAsync(BoardProxy.Create("Board " + slot));
                return host;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartSuite()
        {
            // A host creates the suite on its UI thread, which has a SynchronizationContext.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            GC.KeepAlive(BoardSuite.Suite);
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        /// <summary>
        /// Polls until the condition holds; fails after the timeout.
        /// </summary>
        public static async Task Until(Func<bool> condition, int timeoutMs = 20000)
        {
            var start = DateTime.UtcNow;
            while (!condition())
            {
                if ((DateTime.UtcNow - start).TotalMilliseconds > timeoutMs)
                    throw new TimeoutException("Condition not met in " + timeoutMs + " ms");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Makes the slot Working: waits while it reads a recording mock board, and pairs a fresh one
        /// when it holds none.
        /// </summary>
        public async Task<BoardItem> Working(int slot)
        {
            var board = Suite.Boards.ElementAt(slot);
            if (!(board.Peripheral is BoardProxy proxy) || proxy.Firmware.HasValue)
                await board.PairPeripheralAsync(BoardProxy.Create("Board " + slot));
            await Until(() => board.Status is BoardItemStatus.Working);
            return board;
        }
    }
}
