/*
 * Exercises the one shared BoardSuite end to end: its four slots, settings written by
 * OnDeactivated, scanning over the board, firmware and bootloader centrals, and pairing, moving
 * and unpairing mock boards. It also covers which registers a setup edit writes, suite-wide
 * commands and emulation state, the stream timeslot layout, and saving and loading setups through
 * BoardsDoc. Slots 0 and 1 are made Working through the fixture. Slot 2 is only waited on until it
 * restores its remembered board. Slot 3 is used for pairing and for old firmware and is unpaired
 * again. Asynchronous outcomes are polled with Until.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DradeTra.Model;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public class SuiteTests
    {
        private readonly SuiteFixture fx;
        private BoardSuite Suite => fx.Suite;
        /// <summary>
        /// ElementAt(i) gives the slot at position i in the suite's board order.
        /// </summary>
        private BoardItem Slot(int i) => Suite.Boards.ElementAt(i);

        public SuiteTests(SuiteFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void Suite_has_four_slots_on_distinct_positions_with_titles()
        {
            Assert.Equal(4, Suite.Boards.Count);
            Assert.Equal(4, Suite.Boards.Select(b => b.Position).Distinct().Count());
            Assert.Equal(new[] { "Left RalberelGlove", "Right RalberelGlove", "Left RalberelSensor", "Right RalberelSensor" },
                Suite.Boards.Select(b => b.Title));
            // The statuses were taken before any board was reported or paired, so even slot 2
            // started Empty.
            Assert.All(SuiteFixture.InitialStatuses, s => Assert.IsType<BoardItemStatus.Empty>(s));
            Assert.All(Suite.Boards, b => Assert.Same(Suite, b.Suite));
        }

        [Fact]
        public async Task Design_mode_keeps_settings_in_memory()
        {
            // Slot 2 must be Working so that its entry is in the file that OnDeactivated writes.
            await Until(() => Slot(2).Status is BoardItemStatus.Working);
            Suite.OnDeactivated();
            var saved = File.ReadAllText(fx.SettingsPath);
            Assert.Contains("LeftSensor.Peripheral=", saved);

            // The private factory builds a second suite while design mode is on. The flag is
            // turned off right after, so the shared Package does not stay in design mode for other
            // tests.
            var make = typeof(BoardSuite).GetMethod("MakeSuite", BindingFlags.NonPublic | BindingFlags.Static);
            Package.IsDesignMode = true;
            var design = (BoardSuite)make.Invoke(null, null);
            Package.IsDesignMode = false;
            design.OnDeactivated();
            // Deactivating the design-mode suite must leave the settings file exactly as it was.
            Assert.Equal(saved, File.ReadAllText(fx.SettingsPath));
        }

        [Fact]
        public void Scan_runs_on_all_centrals_and_lists_found_boards()
        {
            // Each entry records the sender and whether the scan started (true) or stopped
            // (false).
            var scans = new ConcurrentQueue<(object, bool)>();
            ScanEventHandler onScan = (s, e) => scans.Enqueue((s, e.IsScan));
            var centrals = new[] { fx.Host.BoardCentral, fx.Host.FirmwareCentral, fx.Host.BootloaderCentral };
            foreach (var c in centrals) c.ScanChanged += onScan;
            var changes = new ConcurrentQueue<string>();
            System.ComponentModel.PropertyChangedEventHandler onChange = (s, e) => changes.Enqueue(e.PropertyName);
            Suite.PropertyChanged += onChange;
            var before = Suite.NearbyPeripherals.Count;

            Suite.StartScan();
            Suite.StopScan();

            Suite.PropertyChanged -= onChange;
            foreach (var c in centrals) c.ScanChanged -= onScan;
            // One start and stop adds exactly four entries to the nearby list.
            Assert.Equal(before + 4, Suite.NearbyPeripherals.Count);
            // The board central's own peripherals come first in the nearby list.
            Assert.Equal(fx.Host.BoardCentral.Peripherals, Suite.NearbyPeripherals.Take(fx.Host.BoardCentral.Peripherals.Count));
            Assert.True(Suite.HasNearbyPeripherals);
            Assert.Contains(BoardSuiteProperty.NearbyPeripherals, changes);
            foreach (var c in centrals)
            {
                // The sender is the central itself, since ReportingCentral forwards events with
                // itself as sender.
                Assert.Contains(((object)c, true), scans);
                Assert.Contains(((object)c, false), scans);
            }
        }

        [Fact]
        public async Task Remembered_board_is_restored_and_pairings_reach_the_settings_file()
        {
            await Until(() => Slot(2).Status is BoardItemStatus.Working);
            // Slot 2 must hold the very proxy the fixture reported, not a copy found by id.
            Assert.Same(SuiteFixture.Remembered, Slot(2).Peripheral);

            var board = await fx.Working(0);
            Suite.OnDeactivated();
            var lines = File.ReadAllLines(fx.SettingsPath);
            Assert.Contains("LeftSensor.Peripheral=" + Uri.EscapeDataString(SuiteFixture.Remembered.Id), lines);
            // The file names slot 0 LeftGlove and slot 2 LeftSensor, each followed by the
            // URI-escaped peripheral id.
            Assert.Contains("LeftGlove.Peripheral=" + Uri.EscapeDataString(board.Peripheral.Id), lines);
        }

        [Fact]
        public async Task Pairing_reads_all_settings_then_moves_and_unpairs()
        {
            var board = Slot(3);
            // Slot 3 is unpaired first so the test starts from an empty slot.
            await board.PairPeripheralAsync(null);
            var p = BoardProxy.Create("Paired");
            var read = new ConcurrentDictionary<string, bool>();
            // Each register the read touches raises PropertyChanged with its name, and that marks
            // it as read.
            p.PropertyChanged += (s, e) => read[e.PropertyName] = true;
            var progress = new ConcurrentQueue<double>();
            board.PropertyChanged += (s, e) =>
            {
                // Only Reading statuses are recorded, each with its progress value.
                if (e.PropertyName == BoardItemProperty.Status && board.Status is BoardItemStatus.Reading r)
                    progress.Enqueue(r.Progress);
            };
            // Asked for while no board is there: applied by the last step of the read sequence.
            await board.RequestStreamAsync(BoardStreamType.GyroRate);

            await board.PairPeripheralAsync(p);
            await Until(() => board.Status is BoardItemStatus.Working);

            // Eighteen Reading updates arrive in nondecreasing order. The last carries 16/18,
            // about 0.888889, not 1.
            Assert.Equal(18, progress.Count);
            Assert.Equal(progress.OrderBy(x => x), progress);
            Assert.Equal(16.0 / 18.0, progress.Last(), 6);
            Assert.All(("BatteryLevel Temperature SerialNumber StreamTimeslots EmulationModes MouseMotionLink JoystickMotionLink " +
                "SensorDescriptor SensorTrigger InputAxisInfo TurnTrigger AccelAxisInfo AccelTrigger BarometerTrigger EmulationState " +
                "MagnetismUsed UserInfo ImuConfig AutoSleepDisabled").Split(' '), name => Assert.True(read.ContainsKey(name), name));
            Assert.Equal(PeripheralStatus.Connected, p.Status);
            Assert.Equal((20, 21f, "ABCD1234", "191"), (board.BatteryLevel, board.Temperature, board.SerialNumber, board.FirmwareVersion));
            // The GyroRate request made while the slot was empty shows up as three GyroRate
            // timeslots once the read ends.
            Assert.Equal(3, p.StreamTimeslots.Value.GyroRate);

            // Pairing the same board to another slot moves it there.
            var other = Slot(1);
            // This is slot 1's previous peripheral, which may be null.
            var replaced = other.Peripheral;
            // Left to read in the background: later tests wait for the slot to be Working.
            _ = other.PairPeripheralAsync(p);
            // Moving the board leaves slot 3 Empty. The suite maps p to slot 1 only and keeps p
            // connected, while the replaced board is disconnected.
            await Until(() => other.Peripheral == p);
            Assert.IsType<BoardItemStatus.Empty>(board.Status);
            Assert.Same(other, Suite.PairedBoardOfPeripheral(p));
            Assert.Single(Suite.PairedBoardsOfPeripheral(p));
            Assert.Equal(PeripheralStatus.Connected, p.Status);
            if (replaced != null)
                Assert.Equal(PeripheralStatus.Disconnected, replaced.Status);

            // Firmware below the minimum stops at Disconnected with the reason.
            var old = BoardProxy.Create("Old", new FirmwareVersion(BoardDescriptor.MinimumFirmwareVersion - 1));
            await board.PairPeripheralAsync(old);
            await Until(() => board.Status is BoardItemStatus.Disconnected d && d.Reason.Contains("firmware"));
            // The reason text must include the minimum version number.
            Assert.Contains(BoardDescriptor.MinimumFirmwareVersion.ToString(), ((BoardItemStatus.Disconnected)board.Status).Reason);

            // Pairing null empties the slot, disconnects the old-firmware board and leaves it
            // paired to no slot.
            await board.PairPeripheralAsync(null);
            Assert.Null(board.Peripheral);
            Assert.IsType<BoardItemStatus.Empty>(board.Status);
            Assert.Equal(PeripheralStatus.Disconnected, old.Status);
            Assert.False(Suite.IsBoardPeripheralPaired(old));
            // This balances the GyroRate request made before pairing.
            await board.ReleaseStreamAsync(BoardStreamType.GyroRate);
        }

        /// <summary>
        /// Each case names one edit, followed by the only registers that sending it may write.
        /// </summary>
        [Theory]
        [InlineData("Mouse", "MouseMotionLink")]
        [InlineData("Joystick", "JoystickMotionLink")]
        [InlineData("Finger", "SensorDescriptor", "SensorTrigger")]
        [InlineData("InputAxis", "InputAxisInfo", "TurnTrigger")]
        [InlineData("InputAxisMode", "InputAxisInfo")]
        [InlineData("Accel", "AccelAxisInfo", "AccelTrigger")]
        [InlineData("Barometer", "BarometerTrigger")]
        [InlineData("Emulation", "EmulationModes")]
        [InlineData("Imu", "ImuConfig")]
        [InlineData("UserInfo", "UserInfo")]
        [InlineData("AutoSleep", "AutoSleepDisabled")]
        public async Task Setup_edit_marks_change_and_send_writes_only_it(string edit, params string[] registers)
        {
            var board = await fx.Working(0);
            // Sending once before the edit clears anything still pending, so IsSetupChanged starts
            // false.
            await board.SendPropertiesAsync();
            Assert.False(board.IsSetupChanged);
            Edit(board, edit);
            Assert.True(board.IsSetupChanged);

            var proxy = BoardProxy.Of(board.Peripheral);
            // The call log is drained so only calls made by the next send are checked.
            while (proxy.Calls.TryDequeue(out _)) { }
            var written = new ConcurrentQueue<string>();
            System.ComponentModel.PropertyChangedEventHandler onWrite = (s, e) => written.Enqueue(e.PropertyName);
            board.Peripheral.PropertyChanged += onWrite;
            await board.SendPropertiesAsync();
            board.Peripheral.PropertyChanged -= onWrite;

            Assert.False(board.IsSetupChanged);
            Assert.NotEmpty(written);
            // Every written register must be in the case's list, and at least one must be written.
            Assert.All(written, name => Assert.True(registers.Contains(name), name + " in " + string.Join(",", written)));
            Assert.Contains("CommitChangesAsync", proxy.Calls);
            // ResetImuFilterAsync must be called for the Imu edit and for no other.
            Assert.Equal(edit == "Imu", proxy.Calls.Contains("ResetImuFilterAsync"));
        }

        /// <summary>
        /// Each case changes one element of a copied array or value and assigns a new setup object,
        /// so the board sees a change.
        /// </summary>
        private static void Edit(BoardItem board, string edit)
        {
            // An enabled trigger with MaxValue 42 differs from KeyTrigger.Empty.
            var trigger = KeyTrigger.Empty;
            trigger.IsEnabled = true;
            trigger.MaxValue = 42;
            var mouse = board.MouseSetup.AxisMotionLinks.ToArray();
            var joystick = board.JoystickSetup.AxisMotionLinks.ToArray();
            var fingers = board.FingerSetup.Sensors.ToArray();
            var inputs = board.InputAxisSetup.TriggerLinks.ToArray();
            var accels = board.AccelSetup.TriggerLinks.ToArray();
            var baro = board.BarometerSetup.Triggers.ToArray();
            var modes = board.EmulationModes;
            var imu = board.ImuConfig;
            var info = board.UserInfo;
            switch (edit)
            {
                // The mouse setup is built with its copy constructor, keeping its other settings.
                // The joystick setup is built fresh with only its links.
                case "Mouse": mouse[0].Factor += 1; board.MouseSetup = new MouseSetup(board.MouseSetup) { AxisMotionLinks = mouse }; break;
                case "Joystick": joystick[5].Factor += 1; board.JoystickSetup = new JoystickSetup { AxisMotionLinks = joystick }; break;
                case "Finger": fingers[9].PrimaryTrigger = trigger; board.FingerSetup = new FingerSetup { Sensors = fingers }; break;
                case "InputAxis": inputs[2].SecondaryTrigger = trigger; board.InputAxisSetup = new InputAxisSetup { TriggerLinks = inputs }; break;
                // Twist becomes Projection, and any other mode becomes Twist.
                case "InputAxisMode": inputs[0].Mode = inputs[0].Mode == AxisMode.Twist ? AxisMode.Projection : AxisMode.Twist; board.InputAxisSetup = new InputAxisSetup { TriggerLinks = inputs }; break;
                case "Accel": accels[5].PrimaryTrigger = trigger; board.AccelSetup = new AccelSetup { TriggerLinks = accels }; break;
                case "Barometer": baro[5] = trigger; board.BarometerSetup = new BarometerSetup { Triggers = baro }; break;
                case "Emulation": modes.Barometer = !modes.Barometer; board.EmulationModes = modes; break;
                case "Imu": imu.MadgwickBeta += 0.01f; board.ImuConfig = imu; break;
                case "UserInfo":
                    // Ceil becomes Wall, and any other orientation becomes Ceil.
                    var flipped = info.Orientation == PlateOrientation.RalbeRelCeil ? PlateOrientation.RalbeRelWall : PlateOrientation.RalbeRelCeil;
                    board.UserInfo = new BoardUserInfo(info.Position, flipped, info.SensorAssembly);
                    break;
                case "AutoSleep": board.AutoSleepDisabled = !board.AutoSleepDisabled; break;
            }
        }

        [Fact]
        public async Task Suite_commands_and_emulation_reach_only_working_boards()
        {
            var a = await fx.Working(0);
            var b = await fx.Working(1);
            await Until(() => Slot(2).Status is BoardItemStatus.Working);
            var idle = Slot(3);
            // Firmware version 1 leaves slot 3 Disconnected, giving one board that is not Working.
            var old = BoardProxy.Create("Idle", new FirmwareVersion(1));
            await idle.PairPeripheralAsync(old);
            await Until(() => idle.Status is BoardItemStatus.Disconnected d && d.Reason.Contains("firmware"));
            // proxies[i] belongs to slot i, so indexes 0 to 2 are the Working boards and 3 is the
            // idle one.
            var proxies = Suite.Boards.Select(x => BoardProxy.Of(x.Peripheral)).ToArray();
            foreach (var p in proxies)
                while (p.Calls.TryDequeue(out _)) { }

            await Suite.TareAsync();
            await Suite.ResetImuFilterAsync();
            await Suite.CalibrateGyroAsync();
            await Suite.CommitChangesAsync();
            await Suite.SendPropertiesAsync();

            var commands = new[] { "TareAsync", "ResetImuFilterAsync", "CalibrateGyroAsync", "CommitChangesAsync" };
            for (var i = 0; i < 3; i++)
            {
                Assert.All(commands, c => Assert.Contains(c, proxies[i].Calls));
                // CommitChangesAsync is logged twice: once from the suite's commit and once from
                // SendPropertiesAsync, which also commits, as the setup test checks.
                Assert.Equal(2, proxies[i].Calls.Count(c => c == "CommitChangesAsync"));
            }
            // The Disconnected board received none of the commands.
            Assert.Empty(proxies[3].Calls);

            var changes = new ConcurrentQueue<string>();
            System.ComponentModel.PropertyChangedEventHandler onChange = (s, e) => changes.Enqueue(e.PropertyName);
            Suite.PropertyChanged += onChange;
            // The idle board's emulation is turned on directly. The suite still reports Disabled
            // after writing false, so that board is not counted.
            await old.EmulationState.WriteAsync(true);
            await Suite.EmulationStateWriteAsync(false);
            Assert.Equal(BoardEmulationState.Disabled, Suite.EmulationState);
            await a.Peripheral.EmulationState.WriteAsync(true);
            // One Working board turned back on while the others stay off gives Mixed.
            Assert.Equal(BoardEmulationState.Mixed, Suite.EmulationState);
            await Suite.EmulationStateWriteAsync(true);
            Assert.Equal(BoardEmulationState.Enabled, Suite.EmulationState);
            Assert.True(b.Peripheral.EmulationState.Value);
            Assert.Contains(BoardSuiteProperty.EmulationState, changes);
            Assert.True(Suite.HasWorkingBoards);
            Suite.PropertyChanged -= onChange;

            // Slot 3 is unpaired again for later tests.
            await idle.PairPeripheralAsync(null);
        }

        [Fact]
        public async Task Streams_are_counted_and_laid_out_in_timeslots()
        {
            var board = await fx.Working(0);
            var timeslots = board.Peripheral.StreamTimeslots;
            var samples = new ConcurrentQueue<BoardStreamType>();
            BoardStreamEventHandler onStream = (s, e) => samples.Enqueue(e.StreamType);
            board.Stream += onStream;

            // With one tared quaternion request, it takes 3 timeslots and Mouse gets 9.
            await board.RequestStreamAsync(BoardStreamType.TaredQuaternion);
            Assert.Equal(3, timeslots.Value.TaredQuaternion);
            Assert.Equal(9, timeslots.Value.Mouse);
            await board.RequestStreamAsync(BoardStreamType.CalibratedMagnetism);
            // Adding calibrated magnetism (1 slot) and a second quaternion request leaves the
            // quaternion at 3, with mouse, keyboard and joystick at 8 each.
            await board.RequestStreamAsync(BoardStreamType.TaredQuaternion);
            var layout = timeslots.Value;
            Assert.Equal((3, 1, 8, 8, 8), (layout.TaredQuaternion, layout.CalibratedMagnetism, layout.Mouse, layout.Keyboard, layout.Joystick));

            await SuiteFixture.Until(() => samples.Contains(BoardStreamType.TaredQuaternion), 5000);
            board.Stream -= onStream;

            await board.ReleaseStreamAsync(BoardStreamType.TaredQuaternion);
            // Requests are counted. After one of two releases the stream stays and keeps its 3
            // slots.
            Assert.True(board.HasStream(BoardStreamType.TaredQuaternion));
            Assert.Equal(3, timeslots.Value.TaredQuaternion);
            await board.ReleaseStreamAsync(BoardStreamType.TaredQuaternion);
            await board.ReleaseStreamAsync(BoardStreamType.CalibratedMagnetism);
            Assert.False(board.HasStream(BoardStreamType.TaredQuaternion));
            layout = timeslots.Value;
            // With both streams fully released, their slots are 0 and mouse, keyboard and joystick
            // go back to 10.
            Assert.Equal((0, 0, 10, 10, 10), (layout.TaredQuaternion, layout.CalibratedMagnetism, layout.Mouse, layout.Keyboard, layout.Joystick));
        }

        [Fact]
        public void BoardsDoc_saves_and_loads_the_suite_setups()
        {
            var requested = new ConcurrentDictionary<object, bool>();
            foreach (var b in Suite.Boards)
                b.DataRequested += s => requested[s] = true;
            var doc = new BoardsDoc(Suite);
            var stream = new MemoryStream();
            doc.Save(stream);
            // Saving asks all four slots for their data.
            Assert.Equal(4, requested.Count);

            var board = Slot(3);
            var saved = board.MouseSetup;
            var links = saved.AxisMotionLinks.ToArray();
            // Slot 3's mouse factor is changed after the save, so the load has something to undo.
            links[1].Factor += 2;
            board.MouseSetup = new MouseSetup(saved) { AxisMotionLinks = links };
            Assert.False(board.MouseSetup.Equals(saved));

            stream.Position = 0;
            doc.Load(stream);
            // Loading the saved stream restores the earlier mouse setup.
            Assert.True(board.MouseSetup.Equals(saved));
        }

        /// <summary>
        /// This shorthand uses the fixture's default 20 s timeout.
        /// </summary>
        private static Task Until(Func<bool> condition) => SuiteFixture.Until(condition);
    }
}
