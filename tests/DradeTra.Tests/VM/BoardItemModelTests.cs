/*
 * Exercises the board item models against the shared suite fixture: the main menu's per-slot
 * items, scanning for and choosing nearby peripherals, pairing through the Pairing paragraph,
 * heading from magnetism samples, setup commands, emulation toggles and uploading the setup.
 * Models are built and driven on the UiThread via Ui.Run, and sensor samples are injected with
 * UiThread.RaiseStream. Every test works on the same BoardSuite, so slot 3 is emptied before tests
 * that need a free slot, and several tests restore in finally what they change.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Model.Entities;
using DradeTra.Model.Utils;
using DradeTra.Tests.Model;
using DradeTra.VM.Base;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using Xunit;

namespace DradeTra.Tests.VM
{
    /// <summary>
    /// Sharing the "Suite" collection keeps these tests from running in parallel with the other
    /// classes that use the same fixture.
    /// </summary>
    [Collection("Suite")]
    public class BoardItemModelTests
    {
        private static readonly UiThread Ui = UiThread.Instance;
        private readonly SuiteFixture fx;
        private BoardSuite Suite => fx.Suite;
        private BoardItem Slot(int i) => Suite.Boards.ElementAt(i);

        public BoardItemModelTests(SuiteFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// The model is constructed inside Ui.Run, on the UI thread, as a host would create it.
        /// </summary>
        private static BoardItemModel<string> Item(BoardItem board) =>
            Ui.Run(() => new BoardItemModel<string>(board, Images.Instance));

        /// <summary>
        /// Slot 3 emptied, and a freshly scanned board no slot holds.
        /// </summary>
        private async Task<IBoardPeripheral> FreeSlot3AndFreshBoard()
        {
            // Pairing null empties slot 3, so the test can pair a board into it.
            await Slot(3).PairPeripheralAsync(null);
            Ui.Run(() => Suite.StartScan());
            // Takes the last scanned peripheral that no slot holds; Last throws if every nearby
            // board is paired.
            return Suite.NearbyPeripherals.OfType<IBoardPeripheral>().Last(p => !Suite.IsBoardPeripheralPaired(p));
        }

        [Fact]
        public void MainMenu_has_an_item_per_slot_selects_the_first_and_ignores_null()
        {
            var menu = Ui.Run(() => new MainMenuModel<string>(Suite, Images.Instance));

            // One item per board, in the suite's order.
            Assert.Equal(Suite.Boards, menu.Items.Select(x => x.Board));
            Assert.Same(menu.Items[0], menu.SelectedItem);
            // Setting null is ignored and the first item stays selected.
            menu.SelectedItem = null;
            Assert.Same(menu.Items[0], menu.SelectedItem);
            menu.SelectedItem = menu.Items[2];
            Assert.Same(menu.Items[2], menu.SelectedItem);
            // Name and version are read from the assembly that holds the menu model.
            var name = typeof(MainMenuModel<>).Assembly.GetName();
            Assert.Equal(name.Name, menu.ProductName);
            Assert.Equal(name.Version.ToString(), menu.ProductVersion);
            // The product details come from attributes an assembly may lack; a missing one gives null.
            Assert.Null(typeof(MainMenuModel<>).Assembly.GetTrademarkString());
        }

        [Fact]
        public async Task Scan_fills_nearby_peripherals_and_picks_the_first()
        {
            var item = Item(Slot(3));
            // After the scan the item's list must hold exactly four more entries than the suite
            // had before it.
            var before = Suite.NearbyPeripherals.Count;

            Ui.Run(() => item.ScanCommand.Execute(null));

            // The scan's choice is the first nearby peripheral.
            Assert.Same(Suite.NearbyPeripherals[0], Ui.Run(() => item.Peripheral));
            Assert.True(item.HasNearbyPeripherals);
            Assert.Equal(before + 4, item.NearbyPeripherals.Count);
            // A null from a refreshed list keeps a choice that is still nearby, not one that is gone.
            Ui.Run(() => item.Peripheral = null);
            Assert.NotNull(item.Peripheral);
            Ui.Run(() => item.Peripheral = BoardProxy.Create("Gone"));
            Ui.Run(() => item.Peripheral = null);
            Assert.Null(item.Peripheral);
            await Task.CompletedTask;
        }

        [Fact]
        public async Task Pairing_command_pairs_then_unpairs_and_base_info_follows()
        {
            var fresh = await FreeSlot3AndFreshBoard();
            var board = Slot(3);
            var item = Item(board);
            // Before pairing, the first four details read not connected or not received, and every
            // setup paragraph is disabled.
            Assert.Equal(new[] { "Not conn.", "Not received", "Not received", "Not conn." },
                Ui.Run(() => item.BaseInfo.Take(4).Select(x => x.Detail).ToArray()));
            Assert.All(item.Setup, x => Assert.False(x.IsEnabled));

            Ui.Run(() => item.Peripheral = fresh);
            // With a free board chosen, the pairing paragraph offers Connect with the link icon.
            Assert.Equal(("Connect", ImageName.IconLink, true), Ui.Run(() => (item.Pairing.Title, item.Pairing.IconName, item.Pairing.IsEnabled)));
            Ui.Run(() => item.Pairing.Command.Execute(null));
            // Pairing completes asynchronously, so the test waits until the title reads "Disconn."
            // and the setup paragraphs are enabled.
            await SuiteFixture.Until(() => Ui.Run(() => item.Pairing.Title == "Disconn." && item.Setup.All(x => x.IsEnabled)));

            Assert.Same(fresh, board.Peripheral);
            // Once paired, the four details show the board's reported values; the temperature uses
            // N1 in the current culture, so 21 reads "21.0° C" under the invariant culture.
            Assert.Equal(new[] { "20%", "ABCD1234", board.FirmwareVersion, $"{21f:N1}° C" },
                Ui.Run(() => item.BaseInfo.Take(4).Select(x => x.Detail).ToArray()));
            Assert.Equal(ImageName.IconUnlink, item.Pairing.IconName);
            Assert.Equal(fresh.Name, item.PeripheralTitle);

            // Executing the same command again unpairs: the title returns to Connect and the
            // battery detail to not connected.
            Ui.Run(() => item.Pairing.Command.Execute(null));
            await SuiteFixture.Until(() => Ui.Run(() => item.Pairing.Title == "Connect" && item.Battery.Detail == "Not conn."));
            Assert.Null(board.Peripheral);
            Assert.All(item.Setup, x => Assert.False(x.IsEnabled));
        }

        [Fact]
        public async Task A_board_paired_to_another_slot_cannot_be_linked()
        {
            // Slot 0's working board is already paired, so it belongs to another slot.
            var other = (await fx.Working(0)).Peripheral;
            var item = Item(Slot(3));

            Ui.Run(() => item.Peripheral = other);

            // A board paired elsewhere disables pairing and leaves no command at all, not just a
            // disabled one.
            Assert.False(item.Pairing.IsEnabled);
            Assert.Null(item.Pairing.Command);
        }

        [Fact]
        public void Magnetism_samples_turn_the_smoothed_heading()
        {
            var board = Slot(3);
            var item = Item(board);
            // With no samples yet the heading reads 0°.
            Assert.Equal("0°", item.Heading.Detail);

            // A magnetism sample along Z reads 90°.
            UiThread.RaiseStream(board, new BoardFloatVectorEventArgs(BoardStreamType.CalibratedMagnetism, new Vector3f(0, 0, 1)));
            Assert.Equal("90°", Ui.Run(() => item.Heading.Detail));
            // Other streams are ignored; one sample along X only turns the smoothed vector half way.
            UiThread.RaiseStream(board, new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, new Vector3f(1, 0, 0)));
            UiThread.RaiseStream(board, new BoardFloatVectorEventArgs(BoardStreamType.CalibratedMagnetism, new Vector3f(1, 0, 0)));
            Assert.Equal("44°", Ui.Run(() => item.Heading.Detail));
        }

        [Fact]
        public async Task Setup_commands_raise_CommandExecuted_with_their_command()
        {
            var item = Item(await fx.Working(0));
            var raised = new List<BoardItemCommand>();
            // Records the command each setup paragraph reports, in the order raised.
            item.CommandExecuted += (s, e) => raised.Add(e.Command);

            // On a working board every setup paragraph is enabled.
            Assert.All(item.Setup, x => Assert.True(x.IsEnabled));
            foreach (var paragraph in item.Setup)
                paragraph.Command.Execute(null);

            Assert.Equal(new[]
            {
                BoardItemCommand.MouseSetup, BoardItemCommand.JoystickSetup, BoardItemCommand.FingersSetup,
                BoardItemCommand.InputAxisSetup, BoardItemCommand.AccelerationSetup, BoardItemCommand.BarometerSetup,
            }, raised);
        }

        [Fact]
        public async Task Emulation_toggles_read_and_write_the_slot_modes()
        {
            var board = await fx.Working(0);
            var item = Item(board);
            // The shared board's modes are saved and written back in finally.
            var saved = board.EmulationModes;
            // Readers for the six modes, in the same order as the toggles.
            var fields = new System.Func<EmulationModes, bool>[]
            {
                x => x.Mouse, x => x.Joystick, x => x.Fingers, x => x.InputAxis, x => x.Acceleration, x => x.Barometer,
            };
            var notified = new ConcurrentQueue<string>();
            // Only the Barometer toggle, index 5, is watched; the test expects six Value
            // notifications over the six changes, not just the one for its own mode.
            item.EmulationModes[5].PropertyChanged += (s, e) => notified.Enqueue(e.PropertyName);
            try
            {
                for (var i = 0; i < fields.Length; i++)
                {
                    var before = board.EmulationModes;
                    var toggle = item.EmulationModes[i];
                    // Each toggle flips its mode on the board and then reads back the board's
                    // value.
                    toggle.Value = !fields[i](before);
                    Assert.Equal(!fields[i](before), fields[i](board.EmulationModes));
                    Assert.Equal(fields[i](board.EmulationModes), toggle.Value);
                    // Exactly one of the six modes changes per toggle; the other five compare
                    // equal.
                    Assert.Equal(5, Enumerable.Range(0, 6).Count(j => fields[j](before) == fields[j](board.EmulationModes)));
                }
                Assert.Equal(new[] { "Mouse", "Joystick", "Fingers", "Input Axis", "Acceleration", "Barometer" }, item.EmulationModes.Select(x => x.Name));
                Assert.Equal(6, notified.Count(x => x == nameof(ItemPropertyModel.Value)));
            }
            finally
            {
                board.EmulationModes = saved;
            }
        }

        [Fact]
        public async Task Upload_sends_the_setup_disabled_meanwhile_and_reports_success()
        {
            var board = await fx.Working(0);
            var upload = Item(board).Upload;
            // Flipping Barometer on the slot makes the upload button white on the destructive
            // colour.
            var modes = board.EmulationModes;
            modes.Barometer = !modes.Barometer;
            board.EmulationModes = modes;
            Assert.Equal((Rgba.White, RgbaExtensions.DestructiveColor), (upload.Foreground, upload.Background));
            var enabled = new ConcurrentQueue<bool>();
            // IsEnabled changes are recorded to show the button disabled while the upload runs and
            // enabled after.
            upload.PropertyChanged += (s, e) => { if (e.PropertyName == "IsEnabled") enabled.Enqueue(upload.IsEnabled); };
            var results = new ConcurrentQueue<bool>();
            upload.Uploaded += (s, e) => results.Enqueue(e.IsSucceded);

            Ui.Run(() => upload.Command.Execute(null));
            await SuiteFixture.Until(() => results.Count > 0);

            Assert.Equal(new[] { true }, results);
            Assert.Equal(new[] { false, true }, enabled.Take(2));
            // Success means the board now holds the slot's modes and the slot no longer counts its
            // setup as changed, so the button returns to black on the brand colour.
            Assert.Equal(modes, board.Peripheral.EmulationModes.Value);
            Assert.False(board.IsSetupChanged);
            Assert.Equal((Rgba.Black, RgbaExtensions.BrandColor), (upload.Foreground, upload.Background));
        }

        [Fact]
        public async Task Upload_without_a_board_reports_failure()
        {
            // Slot 3 is emptied so the upload has no board to send to.
            await Slot(3).PairPeripheralAsync(null);
            var upload = Item(Slot(3)).Upload;
            var results = new ConcurrentQueue<bool>();
            upload.Uploaded += (s, e) => results.Enqueue(e.IsSucceded);

            Ui.Run(() => upload.Command.Execute(null));
            await SuiteFixture.Until(() => results.Count > 0);

            Assert.Equal(new[] { false }, results);
            // Without a board the button stays disabled after the failure.
            Assert.False(upload.IsEnabled);
        }
    }
}
