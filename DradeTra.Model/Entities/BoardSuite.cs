/*
 * Groups four fixed board slots, three peripheral centrals used for scanning, and a persistent
 * key-value store behind one shared static instance. Each bulk board operation starts a task for
 * every board whose Status is Working and then awaits those tasks in array order. Change events
 * from boards and centrals come back out as PropertyChanged for the suite's derived properties.
 * The instance picks an in-memory store in design mode and a store at a local storage path
 * otherwise.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Model.Core;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Peripheral.Wired;
using QuateDex.Base.Tools;
using QuateDex.Base.Board;

namespace DradeTra.Model.Entities
{
    public sealed class BoardSuite : INotifyPropertyChanged, IBoardsSetup
    {
        /// <summary>
        /// Created in the constructor in the order LeftGlove, RightGlove, LeftSensor, RightSensor;
        /// the array never changes size and is handed out directly through both Boards properties.
        /// </summary>
        private readonly BoardItem[] boards;

        private readonly BoardBarrel barrel;

        private readonly BoardRestorator restorator;

        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly IPeripheralCentral boardCentral;

        private readonly IPeripheralCentral firmwareCentral;

        private readonly IPeripheralCentral bootloaderCentral;

        private readonly object lockThis = new object();

        private readonly BoardUpdateChecker updateChecker = new BoardUpdateChecker();

        public string EmulationEnablingKeyname { get; } = "K";

        public IBoardProductsCollection RemoteProducts => updateChecker;

        public Task UpdateRemoteProductsAsync() => updateChecker.UpdateAsync();

        public async Task TareAsync() =>
            await RunBoardsOperation(board => board.TareAsync());

        public async Task ResetImuFilterAsync() =>
            await RunBoardsOperation(board => board.ResetImuFilterAsync());

        public async Task CalibrateGyroAsync() =>
            await RunBoardsOperation(board => board.CalibrateGyroAsync());

        public async Task CommitChangesAsync() =>
            await RunBoardsOperation(board => board.CommitChangesAsync());

        /// <summary>
        /// Every send is started before any is awaited, so working boards are handled at once;
        /// skipped boards add nothing, and with none working the method finishes at once.
        /// </summary>
        public async Task SendPropertiesAsync()
        {
            var tasks = new List<Task>();
            foreach (var item in boards)
            {
                if (item.Status is BoardItemStatus.Working)
                    tasks.Add(item.SendPropertiesAsync());
            }
            foreach (var task in tasks)
                await task;
        }

        /// <summary>
        /// Looks only at working boards; for example, two working boards reporting true and false
        /// give Mixed, all true gives Enabled, and no working boards at all give Disabled.
        /// </summary>
        public BoardEmulationState EmulationState
        {
            get
            {
                var isEnabled = false;
                var isDisabled = false;
                foreach (var item in boards)
                {
                    if (item.Status is BoardItemStatus.Working)
                    {
                        if (item.Peripheral.EmulationState.Value)
                            isEnabled = true;
                        else
                            isDisabled = true;
                    }
                }
                // Enabled needs at least one true and no false; any set of only false values also
                // falls through to Disabled.
                if (isEnabled && !isDisabled)
                    return BoardEmulationState.Enabled;
                if (isEnabled && isDisabled)
                    return BoardEmulationState.Mixed;
                return BoardEmulationState.Disabled;
            }
        }

        /// <summary>
        /// Writes the same value to every working board's emulation state, starting all writes
        /// before awaiting them in turn.
        /// </summary>
        public async Task EmulationStateWriteAsync(bool value)
        {
            var tasks = new List<Task>();
            foreach (var item in boards)
            {
                if (item.Status is BoardItemStatus.Working)
                    tasks.Add(item.Peripheral.EmulationState.WriteAsync(value));
            }
            foreach (var task in tasks)
                await task;
        }

        /// <summary>
        /// Stops at the first working board; an all-idle suite gives false.
        /// </summary>
        public bool HasWorkingBoards
        {
            get
            {
                foreach (var item in boards)
                {
                    if (item.Status is BoardItemStatus.Working)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a new array on each read and includes the peripheral of every slot, whatever its
        /// Status.
        /// </summary>
        public IReadOnlyCollection<IBoardPeripheral> BoardPeripherals =>
            Boards.Select(x => x.Peripheral).ToArray();

        /// <summary>
        /// Compares by reference and returns the first slot in array order, or null when no slot
        /// holds this peripheral.
        /// </summary>
        public BoardItem PairedBoardOfPeripheral(IBoardPeripheral peripheral)
        {
            foreach (var board in boards)
            {
                if (board.Peripheral == peripheral)
                    return board;
            }
            return null;
        }

        /// <summary>
        /// Unlike the single lookup, returns every matching slot, and an empty array when none
        /// match.
        /// </summary>
        public BoardItem[] PairedBoardsOfPeripheral(IBoardPeripheral peripheral) =>
            boards.Where(x => x.Peripheral == peripheral).ToArray();

        public bool IsBoardPeripheralPaired(IBoardPeripheral boardPeripheral) =>
            PairedBoardOfPeripheral(boardPeripheral) != null;

        public event PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyCollection<BoardItem> Boards => boards;

        public void Synchronize()
        {
            foreach (var item in boards)
            {
                item.RequestData();
            }
        }

        /// <summary>
        /// Builds a new list on each read, sized to the three counts added up, with board
        /// peripherals first, then firmware, then bootloader ones.
        /// </summary>
        public IReadOnlyList<IPeripheralBase> NearbyPeripherals
        {
            get
            {
                var result = new List<IPeripheralBase>(
                    boardCentral.Peripherals.Count + firmwareCentral.Peripherals.Count + bootloaderCentral.Peripherals.Count);
                result.AddRange(boardCentral.Peripherals);
                result.AddRange(firmwareCentral.Peripherals);
                result.AddRange(bootloaderCentral.Peripherals);
                return result;
            }
        }

        /// <summary>
        /// Reads NearbyPeripherals twice, so two lists are built for each call.
        /// </summary>
        public bool HasNearbyPeripherals => NearbyPeripherals != null && NearbyPeripherals.Count > 0;

        IReadOnlyCollection<IBoardSetup> IBoardsSetup.Boards => boards;

        public void StartScan()
        {
            // All three centrals are started with the same options object.
            var options = new ScanOptions { PreferredInterval = 5.0 };
            boardCentral.StartScan(options);
            firmwareCentral.StartScan(options);
            bootloaderCentral.StartScan(options);
        }

        public void StopScan()
        {
            boardCentral.StopScan();
            firmwareCentral.StopScan();
            bootloaderCentral.StopScan();
        }

        public IWiredBootloader GetBootloader(IPeripheralBase peripheral)
        {
            // The one with the serial number of the given wired peripheral, which may be that bootloader.
            foreach (var loader in bootloaderCentral.Peripherals)
            {
                // A match needs both objects to be wired and to share a serial number; the first
                // such bootloader wins and null comes back when none match or the argument isn't
                // wired.
                if (loader is IWiredBootloader bootloader && peripheral is IWiredPeripheral wired && bootloader.SerialNumber == wired.SerialNumber)
                    return bootloader;
            }
            return null;
        }

        /// <summary>
        /// Call when main window is deactivated.
        /// </summary>
        public void OnDeactivated()
        {
            // Commits the barrel built in the constructor over the key-value store chosen by
            // MakeSuite.
            barrel.Commit();
        }

        /// <summary>
        /// Set once when the class is first initialized, so the store is opened before any caller
        /// uses the suite.
        /// </summary>
        public static BoardSuite Suite = MakeSuite();

        private BoardSuite(IKeyValueBarrel keyValueBarrel)
        {
            // make boards
            boards = new BoardItem[]
                    {
                        new BoardItem(BoardBodyPosition.LeftGlove),
                        new BoardItem(BoardBodyPosition.RightGlove),
                        new BoardItem(BoardBodyPosition.LeftSensor),
                        new BoardItem(BoardBodyPosition.RightSensor)
                    };
            // Each board reports its changes to this suite and gets a back reference, before any
            // central is hooked up.
            foreach (var item in boards)
            {
                item.PropertyChanged += BoardPropertyChanged;
                item.Suite = this;
            }

            // boards management
            boardCentral = BoardManager.GetBoardCentral();
            // All three centrals share one handler, so a change in any of them raises the same
            // NearbyPeripherals notice.
            boardCentral.PeripheralsChanged += Central_PeripheralsChanged;
            firmwareCentral = WiredManager.GetFirmwareCentral();
            firmwareCentral.PeripheralsChanged += Central_PeripheralsChanged;
            bootloaderCentral = WiredManager.GetBootloaderCentral();
            bootloaderCentral.PeripheralsChanged += Central_PeripheralsChanged;

            // persistent storage.
            barrel = new BoardBarrel(keyValueBarrel);
            // Built last because it needs the boards, the board central and the barrel, which must
            // all exist first.
            restorator = new BoardRestorator(boards, boardCentral, barrel);
        }

        private static BoardSuite MakeSuite()
        {
            // Design mode gets an in-memory store, so no settings file is read.
            if (Package.IsDesignMode)
                return new BoardSuite(new MemoryKeyValueBarrel());
            return new BoardSuite(new StreamKeyValueBarrel(
                UrlManager.GetStorageUri("UserSettings.keys").LocalPath));
        }

        private void Central_PeripheralsChanged(object sender, PeripheralsEventArgs e)
        {
            NotifyPropertyChanged(nameof(NearbyPeripherals));
        }

        /// <summary>
        /// Status changes affect BoardPeripherals and emulation changes affect EmulationState;
        /// every other board property is ignored here.
        /// </summary>
        private void BoardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(BoardItem.Status):
                    NotifyPropertyChanged(nameof(BoardPeripherals));
                    break;

                case BoardItemProperty.EmulationState:
                    NotifyPropertyChanged(nameof(EmulationState));
                    break;
            }
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shared by the tare, IMU filter, gyro and commit calls; if a task fails, its exception is
        /// thrown when it is awaited, and tasks later in the list are then not awaited here.
        /// </summary>
        private async Task RunBoardsOperation(System.Func<BoardItem, Task> operation)
        {
            var tasks = new List<Task>();
            foreach (var item in boards)
            {
                if (item.Status is BoardItemStatus.Working)
                    tasks.Add(operation(item));
            }
            foreach (var task in tasks)
                await task;
        }
    }
}
