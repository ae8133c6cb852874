/*
 * Moves a board peripheral's settings between its individual device entries and the setup objects
 * the model works with, one group at a time: mouse and joystick motion links, finger sensors,
 * accelerometer axes, input axes and barometer triggers. Each Get method builds a fresh setup from
 * the Value of each entry, Read methods await ReadAsync on those entries, and Write methods push a
 * setup back through WriteIfChangedAsync. The sensor, accelerometer and input-axis groups pair an
 * info entry with two triggers taken from columns 0 and 1 of a two-dimensional indexer. Every
 * device call here is awaited before the next starts, so none run in parallel.
 */
using QuateDex.Base.Board;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Peripheral;
using System.Linq;
using System.Threading.Tasks;

namespace DradeTra.Model.Entities {
    internal static class BoardPeripheralExtensions {
        /// <summary>
        /// A new MouseSetup's AxisMotionLinks length decides how many entries are copied, so the
        /// peripheral's MouseMotionLinks needs at least that many.
        /// </summary>
        public static IMouseSetup GetMouseSetup(this IBoardPeripheral peripheral) {
            var setup = new MouseSetup();
            // ToArray makes a separate array, so filling it leaves setup unchanged until the array
            // is assigned back.
            var links = setup.AxisMotionLinks.ToArray();

            // Counts against setup.AxisMotionLinks, not the peripheral's list, so the array copied
            // above is never overrun.
            for (var i = 0; i < setup.AxisMotionLinks.Count; i++) {
                links[i] = peripheral.MouseMotionLinks[i].Value;
            }

            // Without this assignment the values copied from the peripheral would be dropped and
            // the default links returned.
            setup.AxisMotionLinks = links;

            return setup;
        }

        public static IJoystickSetup GetJoystickSetup(this IBoardPeripheral peripheral) {
            var setup = new JoystickSetup();
            // Same copy-and-assign-back pattern as GetMouseSetup, taking values from
            // JoystickMotionLinks.
            var links = setup.AxisMotionLinks.ToArray();

            for (var i = 0; i < setup.AxisMotionLinks.Count; i++) {
                links[i] = peripheral.JoystickMotionLinks[i].Value;
            }

            setup.AxisMotionLinks = links;

            return setup;
        }

        public static IFingerSetup GetFingerSetup(this IBoardPeripheral peripheral) {
            var setup = new FingerSetup();
            // Sized by BoardDescriptor.SensorsCount rather than by the new setup, and assigned as
            // a whole to replace setup.Sensors.
            var sensors = new SensorTriggerLink[BoardDescriptor.SensorsCount];

            for (var i = 0; i < BoardDescriptor.SensorsCount; i++) {
                // Column 0 of the trigger indexer becomes PrimaryTrigger and column 1
                // SecondaryTrigger; for sensor 2 these are SensorTriggers[2, 0] and
                // SensorTriggers[2, 1].
                sensors[i] = new SensorTriggerLink {
                    Info = peripheral.SensorDescriptors[i].Value,
                    PrimaryTrigger = peripheral.SensorTriggers[i, 0].Value,
                    SecondaryTrigger = peripheral.SensorTriggers[i, 1].Value
                };
            }

            setup.Sensors = sensors;

            return setup;
        }

        public static IAccelSetup GetAccelSetup(this IBoardPeripheral peripheral) {
            var setup = new AccelSetup();
            // Built like the finger setup, one link per accelerometer axis from AccelAxisInfos and
            // the two AccelTriggers columns.
            var links = new AccelAxisLink[BoardDescriptor.AccelAxisCount];

            for (var i = 0; i < BoardDescriptor.AccelAxisCount; i++) {
                links[i] = new AccelAxisLink {
                    Info = peripheral.AccelAxisInfos[i].Value,
                    PrimaryTrigger = peripheral.AccelTriggers[i, 0].Value,
                    SecondaryTrigger = peripheral.AccelTriggers[i, 1].Value
                };
            }

            setup.TriggerLinks = links;

            return setup;
        }

        public static IInputAxisSetup GetInputAxisSetup(this IBoardPeripheral peripheral) {
            var setup = new InputAxisSetup();
            // One link per turn axis, sized by BoardDescriptor.TurnAxisCount, from InputAxisInfos
            // and the two InputAxisTriggers columns.
            var links = new InputAxisLink[BoardDescriptor.TurnAxisCount];

            for (var i = 0; i < BoardDescriptor.TurnAxisCount; i++) {
                links[i] = new InputAxisLink {
                    Info = peripheral.InputAxisInfos[i].Value,
                    PrimaryTrigger = peripheral.InputAxisTriggers[i, 0].Value,
                    SecondaryTrigger = peripheral.InputAxisTriggers[i, 1].Value
                };
            }

            setup.TriggerLinks = links;

            return setup;
        }

        public static IBarometerSetup GetBarometerSetup(this IBoardPeripheral peripheral) {
            var setup = new BarometerSetup();
            // Barometer triggers have no info entry; each slot copies the Value of one
            // BarometerTriggers entry.
            var triggers = new KeyTrigger[BoardDescriptor.BarometerTriggersCount];

            for (var i = 0; i < BoardDescriptor.BarometerTriggersCount; i++) {
                triggers[i] = peripheral.BarometerTriggers[i].Value;
            }

            setup.Triggers = triggers;

            return setup;
        }

        /// <summary>
        /// Awaits ReadAsync on each entry in index order; the count comes from BoardDescriptor, not
        /// from a setup.
        /// </summary>
        public static async Task ReadMouseSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.MouseMotionLinksCount; i++) {
                await peripheral.MouseMotionLinks[i].ReadAsync();
            }
        }

        /// <summary>
        /// value.AxisMotionLinks needs at least MouseMotionLinksCount entries; each is handed to
        /// WriteIfChangedAsync in turn, and if an await throws, later entries are not written while
        /// earlier ones stay written.
        /// </summary>
        public static async Task WriteMouseSetupAsync(this IBoardPeripheral peripheral, IMouseSetup value) {
            for (var i = 0; i < BoardDescriptor.MouseMotionLinksCount; i++) {
                await peripheral.MouseMotionLinks[i].WriteIfChangedAsync(value.AxisMotionLinks[i]);
            }
        }

        public static async Task ReadJoystickSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.JoystickMotionLinksCount; i++) {
                await peripheral.JoystickMotionLinks[i].ReadAsync();
            }
        }

        public static async Task WriteJoystickSetupAsync(this IBoardPeripheral peripheral, IJoystickSetup value) {
            for (var i = 0; i < BoardDescriptor.JoystickMotionLinksCount; i++) {
                await peripheral.JoystickMotionLinks[i].WriteIfChangedAsync(value.AxisMotionLinks[i]);
            }
        }

        /// <summary>
        /// For each sensor reads the descriptor, then the primary and secondary triggers, the same
        /// entries GetFingerSetup takes Value from.
        /// </summary>
        public static async Task ReadFingerSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.SensorsCount; i++) {
                await peripheral.SensorDescriptors[i].ReadAsync();
                await peripheral.SensorTriggers[i, 0].ReadAsync();
                await peripheral.SensorTriggers[i, 1].ReadAsync();
            }
        }

        public static async Task WriteFingerSetupAsync(this IBoardPeripheral peripheral, IFingerSetup value) {
            for (var i = 0; i < BoardDescriptor.SensorsCount; i++) {
                // Each sensor's info and both triggers are written before moving on to the next
                // index.
                var triggerLink = value.Sensors[i];

                await peripheral.SensorDescriptors[i].WriteIfChangedAsync(triggerLink.Info);
                await peripheral.SensorTriggers[i, 0].WriteIfChangedAsync(triggerLink.PrimaryTrigger);
                await peripheral.SensorTriggers[i, 1].WriteIfChangedAsync(triggerLink.SecondaryTrigger);
            }
        }

        /// <summary>
        /// Reads each axis info and its trigger columns, the entries GetAccelSetup takes Value
        /// from.
        /// </summary>
        public static async Task ReadAccelSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.AccelAxisCount; i++) {
                await peripheral.AccelAxisInfos[i].ReadAsync();
                await peripheral.AccelTriggers[i, 0].ReadAsync();
                await peripheral.AccelTriggers[i, 1].ReadAsync();
                await peripheral.AccelTriggers[i, 1].ReadAsync();
            }
        }

        /// <summary>
        /// value.TriggerLinks must hold at least AccelAxisCount links; each axis writes info, then
        /// primary, then secondary trigger.
        /// </summary>
        public static async Task WriteAccelSetupAsync(this IBoardPeripheral peripheral, IAccelSetup value) {
            for (var i = 0; i < BoardDescriptor.AccelAxisCount; i++) {
                var triggerLink = value.TriggerLinks[i];

                await peripheral.AccelAxisInfos[i].WriteIfChangedAsync(triggerLink.Info);
                await peripheral.AccelTriggers[i, 0].WriteIfChangedAsync(triggerLink.PrimaryTrigger);
                await peripheral.AccelTriggers[i, 1].WriteIfChangedAsync(triggerLink.SecondaryTrigger);
            }
        }

        /// <summary>
        /// Same per-axis read order as the finger and accelerometer groups, over TurnAxisCount
        /// axes.
        /// </summary>
        public static async Task ReadInputAxisSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.TurnAxisCount; i++) {
                await peripheral.InputAxisInfos[i].ReadAsync();
                await peripheral.InputAxisTriggers[i, 0].ReadAsync();
                await peripheral.InputAxisTriggers[i, 1].ReadAsync();
            }
        }

        /// <summary>
        /// value.TriggerLinks must hold at least TurnAxisCount links; each axis writes info, then
        /// primary, then secondary trigger.
        /// </summary>
        public static async Task WriteInputAxisSetupAsync(this IBoardPeripheral peripheral, IInputAxisSetup value) {
            for (var i = 0; i < BoardDescriptor.TurnAxisCount; i++) {
                var triggerLink = value.TriggerLinks[i];

                await peripheral.InputAxisInfos[i].WriteIfChangedAsync(triggerLink.Info);
                await peripheral.InputAxisTriggers[i, 0].WriteIfChangedAsync(triggerLink.PrimaryTrigger);
                await peripheral.InputAxisTriggers[i, 1].WriteIfChangedAsync(triggerLink.SecondaryTrigger);
            }
        }

        public static async Task ReadBarometerSetupAsync(this IBoardPeripheral peripheral) {
            for (var i = 0; i < BoardDescriptor.BarometerTriggersCount; i++) {
                await peripheral.BarometerTriggers[i].ReadAsync();
            }
        }

        /// <summary>
        /// Writes each trigger of value.Triggers to the entry at the same index; value.Triggers
        /// needs at least BarometerTriggersCount entries.
        /// </summary>
        public static async Task WriteBarometerSetupAsync(this IBoardPeripheral peripheral, IBarometerSetup value) {
            for (var i = 0; i < BoardDescriptor.BarometerTriggersCount; i++) {
                var trigger = value.Triggers[i];

                await peripheral.BarometerTriggers[i].WriteIfChangedAsync(trigger);
            }
        }
    }
}
