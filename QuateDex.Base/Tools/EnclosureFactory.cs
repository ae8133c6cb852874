/*
 * Static catalog of IEnclosureProvider instances, each an EnclosureStore pairing a group name with
 * codes and display labels. It covers board functions, mouse axes and buttons, joystick axes and
 * buttons, gamepad axes and buttons, and keyboard keys. Callers resolve a code through
 * GetEnclosure or ContainsKey, which scan the list for the first entry with that code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Core;

namespace QuateDex.Base.Tools
{
    public static class EnclosureFactory
    {
        /// <summary>
        /// Function codes start at 1, whereas every axis provider here starts at 0.
        /// </summary>
        public static IEnclosureProvider BoardFunctions = new EnclosureStore
        {
            Name = "RensaRen",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(1, "Tare glove"),
                new Enclosure(2, "Start/stop"),
                new Enclosure(3, "Switch mouse/joystick"),
                new Enclosure(4, "Center aimpoint")
            }
        };

        /// <summary>
        /// Mouse axes and mouse buttons share the group name Generic, so EnclosureStore equality
        /// tells them apart only by their lists.
        /// </summary>
        public static IEnclosureProvider MouseAxes = new EnclosureStore
        {
            Name = "Generic",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(0, "Horizontal"),
                new Enclosure(1, "Vertical"),
                new Enclosure(2, "Wheel")
            }
        };

        public static IEnclosureProvider MouseButtons = new EnclosureStore
        {
            Name = "Generic",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(1, "Left button"),
                new Enclosure(2, "Right button"),
                new Enclosure(3, "Middle button")
            }
        };

        /// <summary>
        /// Six joystick axes, codes 0 to 5: three linear axes, then three rotations.
        /// </summary>
        public static IEnclosureProvider JoystickAxes = new EnclosureStore
        {
            Name = "Joystick",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(0, "AXIS X"),
                new Enclosure(1, "AXIS Y"),
                new Enclosure(2, "AXIS Z"),
                new Enclosure(3, "ROTATION X"),
                new Enclosure(4, "ROTATION Y"),
                new Enclosure(5, "ROTATION Z")
            }
        };
        /// <summary>
        /// Codes 1 to 12, each labelled with its own number.
        /// </summary>
        public static IEnclosureProvider JoystickButtons = new EnclosureStore
        {
            Name = "Joystick",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(1, "1"),
                new Enclosure(2, "2"),
                new Enclosure(3, "3"),
                new Enclosure(4, "4"),
                new Enclosure(5, "5"),
                new Enclosure(6, "6"),
                new Enclosure(7, "7"),
                new Enclosure(8, "8"),
                new Enclosure(9, "9"),
                new Enclosure(10, "10"),
                new Enclosure(11, "11"),
                new Enclosure(12, "12")
            }
        };

        /// <summary>
        /// Labels are not unique here: codes 2 and 4 both read "LT &amp; RT", while every code is
        /// distinct, so lookups by code still resolve to one entry.
        /// </summary>
        public static IEnclosureProvider GamepadAxes = new EnclosureStore
        {
            Name = "GamePad",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(0, "X AXIS L. STICK"),
                new Enclosure(1, "Y AXIS L. STICK"),
                new Enclosure(2, "LT & RT"),
                new Enclosure(3, "X AXIS R. STICK"),
                new Enclosure(4, "LT & RT"),
                new Enclosure(5, "Y AXIS R. STICK")
            }
        };

        /// <summary>
        /// Codes 1 to 12, each with a distinct button label.
        /// </summary>
        public static IEnclosureProvider GamepadButtons = new EnclosureStore
        {
            Name = "GamePad",
            Enclosures = new List<Enclosure>
            {
                new Enclosure(1, "A"),
                new Enclosure(2, "B"),
                new Enclosure(3, "X"),
                new Enclosure(4, "Y"),
                new Enclosure(5, "RB"),
                new Enclosure(6, "LB"),
                new Enclosure(7, "BACK"),
                new Enclosure(8, "START"),
                new Enclosure(9, "LEFT STICK"),
                new Enclosure(10, "RIGHT STICK"),
                new Enclosure(11, "HOME"),
                new Enclosure(12, "SELECT")
            }
        };
        /// <summary>
        /// The LINQ query itself is stored, not a list, so each enumeration re-runs Enum.GetValues,
        /// the IsEnabled filter and GetName. Each entry's code is the key's enum value cast to
        /// short.
        /// </summary>
        public static IEnclosureProvider KeyboardButtons = new EnclosureStore
        {
            Name = "Keyboard",
            Enclosures = Enum.GetValues(typeof(KeyboardHidKey)).Cast<KeyboardHidKey>().Where(x => (x.IsEnabled())).Select(x => new Enclosure((short)x, x.GetName()))

        };
    }
}
