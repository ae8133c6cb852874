/*
 * Covers the tool classes. It round-trips user info through the 64-byte BoardUserInfoCoder and
 * checks that decoding rejects a wrong size, header or trailer. It also covers the fallback to
 * preferred info, one-to-one pairing in a sensor assembly and the preferred wiring of each hand.
 * The enclosure lookups and the compass calibrator's per-axis scaling are tested as well.
 */
using System.Linq;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Base
{
    public class ToolsTests
    {
        private readonly BoardUserInfoCoder coder = new BoardUserInfoCoder();

        [Fact]
        public void UserInfoCoder_RoundTrip()
        {
            var info = BoardBodyPosition.RightSensor.PreferredUserInfo();
            info.Orientation = PlateOrientation.RalbeRelWall;
            // Index 3 is left without a tag, then tag 0 is paired with index 4, so both an empty
            // slot and a moved pairing must survive encoding.
            info.SensorAssembly.RemoveIndex(3);
            info.SensorAssembly.Pair(4, 0);

            var bytes = coder.Encode(info);
            var decoded = coder.Decode(bytes);

            Assert.Equal(64, bytes.Length);
            // These exact byte checks fix the layout of the encoding, so changing the field order
            // or the header value breaks them.
            Assert.Equal(new byte[] { 0x19, (byte)BoardBodyPosition.RightSensor, (byte)PlateOrientation.RalbeRelWall, 0, 1 }, bytes.Take(5));
            Assert.Equal(new byte[] { 3, 255 }, bytes.Skip(9).Take(2));
            Assert.True(info.Equals(decoded));
            Assert.Null(decoded.SensorAssembly.TryFindTag(3));
            Assert.Equal(0, decoded.SensorAssembly.FindTag(4));
        }

        /// <summary>
        /// Each row changes one thing: the first cuts the buffer to 63 bytes, the second changes
        /// the header at byte 0 to 0x18, the third changes byte 23 to 0x21. 0x19 is the header the
        /// round-trip test sees.
        /// </summary>
        [Theory]
        [InlineData(63, 0x19, 0x20)]
        [InlineData(64, 0x18, 0x20)]
        [InlineData(64, 0x19, 0x21)]
        public void UserInfoCoder_WrongSizeHeaderOrTrailerThrows(int size, byte header, byte trailer)
        {
            var bytes = coder.Encode(BoardBodyPosition.LeftGlove.PreferredUserInfo());
            bytes[0] = header;
            bytes[23] = trailer;
            Assert.Throws<BoardUserInfoCoderException>(() => coder.Decode(bytes.Take(size).ToArray()));
        }

        [Fact]
        public void UserInfoCoder_DecodeOrDefault_FallsBackToPreferred()
        {
            var stored = BoardBodyPosition.LeftGlove.PreferredUserInfo();
            stored.Orientation = PlateOrientation.RalbeRelWall;
            var bytes = coder.Encode(stored);

            // Bytes stored for a left glove decode as stored with reset false. Asked for as a
            // right glove, or given no bytes, the coder returns that position's preferred info and
            // sets reset.
            Assert.True(stored.Equals(coder.DecodeOrDefault(bytes, BoardBodyPosition.LeftGlove, out var reset)));
            Assert.False(reset);
            Assert.True(BoardBodyPosition.RightGlove.PreferredUserInfo().Equals(coder.DecodeOrDefault(bytes, BoardBodyPosition.RightGlove, out reset)));
            Assert.True(reset);
            Assert.True(BoardBodyPosition.LeftGlove.PreferredUserInfo().Equals(coder.DecodeOrDefault(new byte[0], BoardBodyPosition.LeftGlove, out reset)));
            Assert.True(reset);
        }

        [Fact]
        public void SensorAssembly_PairKeepsOneToOne_AndRemoves()
        {
            var assembly = BoardBodyPosition.LeftGlove.PreferredSensorAssembly();
            var index = assembly.FindIndex(ExternalSensor.IndexBending);

            // Pair(index, tag) moves tag IndexBending to index 0. Its old index loses its tag, and
            // index 0's old tag, PinkyPressure, is unpaired, so 10 tags become 9.
            assembly.Pair(0, ExternalSensor.IndexBending.Tag);

            Assert.Equal(0, assembly.FindIndex(ExternalSensor.IndexBending));
            Assert.Null(assembly.TryFindTag(index));
            Assert.Null(assembly.TryFindIndex(ExternalSensor.PinkyPressure.Tag));
            Assert.Equal(9, assembly.Tags.Count());

            assembly.RemoveTag(ExternalSensor.IndexBending.Tag);
            // Removing tag IndexBending frees index 0 and RemoveIndex(1) drops the pinky bending
            // sensor: 9 − 2 = 7 indexes remain.
            assembly.RemoveIndex(1);
            Assert.Null(assembly.TryFindSensor(0));
            Assert.Null(assembly.TryFindIndex(ExternalSensor.PinkyBending.Tag));
            Assert.Equal(7, assembly.Indexes.Count());
            Assert.False(assembly.Equals(null));
        }

        [Theory]
        [InlineData(BoardBodyPosition.LeftGlove, 8, 1)]
        [InlineData(BoardBodyPosition.RightGlove, 1, 8)]
        public void PreferredAssembly_WiresEachHand(BoardBodyPosition position, int slot0, int slot9)
        {
            var assembly = position.PreferredSensorAssembly();
            Assert.Equal(slot0, assembly.FindTag(0));
            Assert.Equal(slot9, assembly.FindTag(9));
            Assert.Equal(Enumerable.Range(0, 10), assembly.Tags.OrderBy(x => x));
            Assert.Equal(ExternalSensorType.Bending, assembly.TryFindSensor(position.ToString().StartsWith("Left") ? 1 : 0).Type);
        }

        [Fact]
        public void EnclosureFactory_Lookups()
        {
            Assert.Equal("Wheel", EnclosureFactory.MouseAxes.GetEnclosure(2).Name);
            Assert.Equal("AXIS X", EnclosureFactory.JoystickAxes.GetEnclosure(0).Name);
            Assert.True(EnclosureFactory.GamepadButtons.ContainsKey(12));
            Assert.False(EnclosureFactory.MouseButtons.ContainsKey(0));
            // Key 5 is absent from BoardFunctions, so the lookup returns the given fallback
            // enclosure.
            Assert.Equal(new Enclosure(-1, "none"), EnclosureFactory.BoardFunctions.GetEnclosure(5, new Enclosure(-1, "none")));
            Assert.Equal("Page Up", EnclosureFactory.KeyboardButtons.GetEnclosure((short)KeyboardHidKey.PageUp).Name);
            Assert.Equal("1", EnclosureFactory.KeyboardButtons.GetEnclosure((short)KeyboardHidKey.D1).Name);
            Assert.False(EnclosureFactory.KeyboardButtons.ContainsKey((short)KeyboardHidKey.None));
            Assert.True(EnclosureFactory.KeyboardButtons.ContainsKey((short)KeyboardHidKey.RightMeta));
            Assert.False(EnclosureFactory.MouseAxes.Equals(EnclosureFactory.MouseButtons));
        }

        /// <summary>
        /// Reset discards the first step. Half ranges: x −40..40 gives 40, y −50..50 gives 50, z
        /// −70..50 gives 60, with a mean of 50. Scales are 50/40 = 1.25, 50/50 = 1 and 50/60; the
        /// (0,0,0) step lies inside every range and changes nothing.
        /// </summary>
        [Fact]
        public void CompassCalibrator_ScalesEachAxisToTheMeanHalfRange()
        {
            var calibrator = new CompassCalibrator();
            calibrator.Step(new Vector3f(100, 100, 100));
            calibrator.Reset();
            calibrator.Step(new Vector3f(-40, 50, -70));
            calibrator.Step(new Vector3f(40, -50, 50));
            calibrator.Step(new Vector3f(0, 0, 0));

            var m = calibrator.CorrectionMatrix;

            Assert.Equal(1.25f, m.M00, 4);
            Assert.Equal(1.0f, m.M11, 4);
            Assert.Equal(50f / 60f, m.M22, 4);
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 0f, 0f }, new[] { m.M01, m.M02, m.M10, m.M12, m.M20, m.M21 });
        }
    }
}
