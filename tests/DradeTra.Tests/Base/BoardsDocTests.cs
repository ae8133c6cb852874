/*
 * Checks that board setups survive a save to BoardsDoc XML and a load back. MakeSetup gives every
 * section non-default values, so a field dropped on either side makes the equality checks in
 * AssertSame fail. Save and Load pass the document through a MemoryStream in both directions, so
 * the XML is really written and parsed again. The second test damages one section of a saved
 * document and expects Load to fill in the other sections and then report the broken one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QuateDex.Base.Board;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Base
{
    public class BoardsDocTests
    {
        /// <summary>
        /// Plain IBoardSetup holder whose defaults match a LeftSensor board; it is the target whose
        /// properties Load must overwrite with values from the document.
        /// </summary>
        private sealed class Setup : IBoardSetup
        {
            public IBoardUserInfo UserInfo { get; set; } = BoardBodyPosition.LeftSensor.PreferredUserInfo();
            public ImuConfig ImuConfig { get; set; } = ImuConfig.Default;
            public EmulationModes EmulationModes { get; set; }
            public IMouseSetup MouseSetup { get; set; } = new MouseSetup();
            public IJoystickSetup JoystickSetup { get; set; } = new JoystickSetup();
            public IFingerSetup FingerSetup { get; set; } = new FingerSetup();
            public IAccelSetup AccelSetup { get; set; } = new AccelSetup();
            public IInputAxisSetup InputAxisSetup { get; set; } = new InputAxisSetup();
            public IBarometerSetup BarometerSetup { get; set; } = new BarometerSetup();
        }

        /// <summary>
        /// Counts Synchronize calls, so the first test can check that saving synchronizes the suite
        /// exactly once.
        /// </summary>
        private sealed class Suite : IBoardsSetup
        {
            public int Synchronized;
            public IReadOnlyCollection<IBoardSetup> Boards { get; set; }
            public void Synchronize() => Synchronized++;
        }

        /// <summary>
        /// One non-empty trigger shared by every section, so each section's trigger round trip is
        /// tested with keys 4 and 5 and both value limits set.
        /// </summary>
        private static readonly KeyTrigger trigger = new KeyTrigger
        {
            IsEnabled = true, Target = KeyTarget.Joystick, Limit = 3, MinValue = 0.25f, MaxValue = 0.75f,
            Keys = new short[] { 4, 5, 0, 0, 0, 0 }
        };

        private static Setup MakeSetup(BoardBodyPosition position)
        {
            // Every field differs from MotionLink.Empty, and the same link is reused in the mouse
            // and joystick sections.
            var link = new MotionLink { IsEnabled = true, RealAxis = new Vector3f(0, 0.5f, 0), VirtualAxis = 2, Factor = 1.5f, AxisMode = AxisMode.Circular };
            var userInfo = position.PreferredUserInfo();
            // Orientation and pairing sensor index 0 with tag 9 move the user info away from the
            // preferred one, so these fields must really be saved to match after loading.
            userInfo.Orientation = PlateOrientation.RalbeRelWall;
            userInfo.SensorAssembly.Pair(0, 9);
            return new Setup
            {
                UserInfo = userInfo,
                ImuConfig = new ImuConfig { FilterType = ImuFilterType.Mahony, MahonyKp = 0.5f, TickTime = 2500, GyroScale = GyroScale.DPS500, GyroDlpfLevel = 3 },
                EmulationModes = new EmulationModes { Mouse = true, Barometer = true },
                MouseSetup = new MouseSetup { Mode = MouseMode.Relative, AxisMotionLinks = new[] { link, MotionLink.Empty, MotionLink.Empty } },
                JoystickSetup = new JoystickSetup { AxisMotionLinks = new[] { MotionLink.Empty, link } },
                FingerSetup = new FingerSetup
                {
                    Sensors = new[] { new SensorTriggerLink { Info = SensorDescriptor.Predefined(SensorConfiguration.Fast), PrimaryTrigger = trigger, SecondaryTrigger = KeyTrigger.Empty } }
                },
                AccelSetup = new AccelSetup { TriggerLinks = new[] { new AccelAxisLink { IsEnabled = true, RealAxis = new Vector3f(-1, 0, 0), PrimaryTrigger = KeyTrigger.Empty, SecondaryTrigger = trigger } } },
                InputAxisSetup = new InputAxisSetup { TriggerLinks = new[] { new InputAxisLink { IsEnabled = true, Mode = AxisMode.Twist, RealAxis = new Vector3f(0, 0, 1), PrimaryTrigger = trigger, SecondaryTrigger = KeyTrigger.Empty } } },
                BarometerSetup = new BarometerSetup { Triggers = new[] { trigger, KeyTrigger.Empty } },
            };
        }

        /// <summary>
        /// Compares every section of the two setups; the loaded setup starts from defaults, so each
        /// passing check means that section was read from the document.
        /// </summary>
        private static void AssertSame(IBoardSetup expected, IBoardSetup actual)
        {
            Assert.True(expected.MouseSetup.Equals(actual.MouseSetup));
            Assert.True(expected.JoystickSetup.Equals(actual.JoystickSetup));
            Assert.True(expected.FingerSetup.Equals(actual.FingerSetup));
            Assert.True(expected.AccelSetup.Equals(actual.AccelSetup));
            Assert.True(expected.InputAxisSetup.Equals(actual.InputAxisSetup));
            // Pins the loaded mode to the Twist set in MakeSetup as a fixed value, whatever
            // InputAxisSetup.Equals compares.
            Assert.Equal(AxisMode.Twist, actual.InputAxisSetup.TriggerLinks[0].Mode);
            Assert.True(expected.BarometerSetup.Equals(actual.BarometerSetup));
            Assert.Equal(expected.EmulationModes, actual.EmulationModes);
            Assert.Equal(expected.ImuConfig, actual.ImuConfig);
            Assert.True(expected.UserInfo.Equals(actual.UserInfo));
        }

        /// <summary>
        /// The stream is rewound after BoardsDoc writes it, or XDocument.Load would start reading
        /// at its end.
        /// </summary>
        private static XDocument Save(Suite suite)
        {
            var stream = new MemoryStream();
            new BoardsDoc(suite).Save(stream);
            stream.Position = 0;
            return XDocument.Load(stream);
        }

        /// <summary>
        /// Serialises the possibly altered document back to bytes and rewinds, so BoardsDoc reads
        /// the whole of it.
        /// </summary>
        private static void Load(Suite suite, XDocument doc)
        {
            var stream = new MemoryStream();
            doc.Save(stream);
            stream.Position = 0;
            new BoardsDoc(suite).Load(stream);
        }

        [Fact]
        public void SaveThenLoad_GivesEqualSetups()
        {
            var saved = new Suite { Boards = new[] { MakeSetup(BoardBodyPosition.RightGlove), MakeSetup(BoardBodyPosition.LeftGlove) } };
            // Two boards on each side, so the test also checks that boards are matched up in
            // order.
            var loaded = new Suite { Boards = new[] { new Setup(), new Setup() } };

            // Saved where the decimal separator is a comma, loaded where it is a dot.
            var culture = CultureInfo.CurrentCulture;
            // A decimal comma makes any number the save writes with the current culture unreadable
            // to the dot-culture load, so this fails unless numbers are saved
            // culture-independently.
            CultureInfo.CurrentCulture = new CultureInfo("en-US") { NumberFormat = { NumberDecimalSeparator = "," } };
            XDocument doc;
            try
            {
                doc = Save(saved);
            }
            finally
            {
                // Restored in finally so that a failing save does not leave the comma culture set
                // for later tests.
                CultureInfo.CurrentCulture = culture;
            }
            Load(loaded, doc);

            Assert.Equal(1, saved.Synchronized);
            AssertSame(saved.Boards.First(), loaded.Boards.First());
            AssertSame(saved.Boards.Last(), loaded.Boards.Last());
            // The default position is LeftSensor, so LeftGlove here proves the second board's
            // position was loaded in its place.
            Assert.Equal(BoardBodyPosition.LeftGlove, loaded.Boards.Last().UserInfo.Position);
        }

        [Fact]
        public void BrokenSection_LoadsTheRest_AndThrowsNamingIt()
        {
            var saved = new Suite { Boards = new[] { MakeSetup(BoardBodyPosition.RightGlove) } };
            var doc = Save(saved);
            // Removes only the first descendant element of the InputAxisSetup section of the first
            // board; all other sections stay intact.
            doc.Root.Element("Board").Element("InputAxisSetup").Descendants().First().Remove();
            var loaded = new Suite { Boards = new[] { new Setup() } };

            var error = Assert.Throws<AggregateException>(() => Load(loaded, doc));

            // Exactly one inner error is expected, one for the single broken section.
            var inner = Assert.IsType<BoardsDocException>(Assert.Single(error.InnerExceptions));
            // The message names the broken section as Turn, not by its XML element name
            // InputAxisSetup.
            Assert.Equal("Error while reading setup Turn", inner.Message);
            // The mouse section was still loaded even though the load threw.
            Assert.True(saved.Boards.First().MouseSetup.Equals(loaded.Boards.First().MouseSetup));
        }
    }
}
