/*
 * Builds the six on/off emulation-mode entries (Mouse, Joystick, Fingers, Input Axis,
 * Acceleration, Barometer) that a board exposes as editable item properties, in that array order.
 * Each entry reads its flag from the board's current EmulationModes. It writes by copying that
 * value, changing one flag and assigning the whole value back. Each entry also hooks the board's
 * PropertyChanged, so any change to EmulationModes, whether made through one entry or elsewhere,
 * makes every hooked entry refresh its shown value.
 */
using DradeTra.Model.Entities;
using QuateDex.Base;

namespace DradeTra.VM.Base
{
    internal static class EmulationModesProperties
    {
        /// <summary>
        /// Each call builds new entries and adds six new handlers to the board's PropertyChanged,
        /// so calling it twice for the same board leaves both sets subscribed.
        /// </summary>
        public static ItemPropertyModel[] GetEmulationModesProperties(BoardItem board) => new[]
        {
            GetMouseProperty(board),
            GetJoystickProperty(board),
            GetFingersProperty(board),
            GetInputAxisProperty(board),
            GetAccelerationProperty(board),
            GetBarometerProperty(board),
        };

        private static ItemPropertyModel GetMouseProperty(BoardItem board)
        {
            // The setter casts x to bool, so it must receive a boxed bool; any other type throws
            // InvalidCastException before the board is touched.
            var property = new ItemPropertyModel("Mouse", () => board.EmulationModes.Mouse, x =>
            {
                // Changing one flag goes through a local copy and a reassignment, so the board's
                // EmulationModes setter runs and the other five flags keep their current values.
                var modes = board.EmulationModes;
                modes.Mouse = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static ItemPropertyModel GetJoystickProperty(BoardItem board)
        {
            var property = new ItemPropertyModel("Joystick", () => board.EmulationModes.Joystick, x =>
            {
                var modes = board.EmulationModes;
                modes.Joystick = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static ItemPropertyModel GetFingersProperty(BoardItem board)
        {
            var property = new ItemPropertyModel("Fingers", () => board.EmulationModes.Fingers, x =>
            {
                var modes = board.EmulationModes;
                modes.Fingers = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static ItemPropertyModel GetInputAxisProperty(BoardItem board)
        {
            var property = new ItemPropertyModel("Input Axis", () => board.EmulationModes.InputAxis, x =>
            {
                var modes = board.EmulationModes;
                modes.InputAxis = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static ItemPropertyModel GetAccelerationProperty(BoardItem board)
        {
            var property = new ItemPropertyModel("Acceleration", () => board.EmulationModes.Acceleration, x =>
            {
                var modes = board.EmulationModes;
                modes.Acceleration = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static ItemPropertyModel GetBarometerProperty(BoardItem board)
        {
            var property = new ItemPropertyModel("Barometer", () => board.EmulationModes.Barometer, x =>
            {
                var modes = board.EmulationModes;
                modes.Barometer = (bool)x;
                board.EmulationModes = modes;
            });
            board.SubscribePropertyToEmulationModesChange(property);
            return property;
        }

        private static void SubscribePropertyToEmulationModesChange(this BoardItem board, ItemPropertyModel property)
        {
            // The handler ignores every other property name; one EmulationModes change raises
            // NotifyValueChanged on all entries hooked to this board, not only on the one that was
            // edited.
            board.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(BoardItem.EmulationModes))
                {
                    property.NotifyValueChanged();
                }
            };
        }
    }
}
