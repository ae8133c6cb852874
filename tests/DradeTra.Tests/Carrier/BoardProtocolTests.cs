/*
 * Checks protocol rules beneath the board jobs on a peripheral started through
 * BoardPeripheralTests.StartBoardAsync. The rules tested are the trigger layout that depends on
 * firmware, rejection of a damaged reply part, dropping of short stream payloads with NaN turned
 * into 0, and limit checks on stream timeslots made before sending. Results are read from the
 * BoardDeviceStub's Requests or from the peripheral's values and events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Tests.Model;
using QuateDex.Base.Board;
using QuateDex.Base.Peripheral;
using QuateDex.Stubs.BoardDevice;
using Xunit;

namespace DradeTra.Tests.Carrier
{
    /// <summary>
    /// Rules the board jobs rest on: framing, parts, checksums, firmware-dependent layouts.
    /// </summary>
    public class BoardProtocolTests
    {
        /// <summary>
        /// Firmware 180 sends a 25-byte trigger write and 181 sends 33 bytes; on 180 the
        /// RepeatDelay of 0.5 is not kept and reads back as 0.
        /// </summary>
        [Theory]
        [InlineData("180", 25, 0.0)]
        [InlineData("181", 33, 0.5)]
        public async Task KeyTrigger_RepeatDelayOnlyFromFirmware181(string firmware, int sentBytes, double readDelay)
        {
            var (device, board) = await BoardPeripheralTests.StartBoardAsync(firmware);
            var trigger = new KeyTrigger { IsEnabled = true, Target = KeyTarget.Mouse, Limit = 1, MinValue = -1f, MaxValue = 2f, Keys = new short[] { 1, 2, 3, 4, 5, 6 }, RepeatDelay = 0.5 };

            await board.BarometerTriggers[2].WriteAsync(trigger);
            await board.BarometerTriggers[2].ReadAsync();

            Assert.Equal(sentBytes, device.Requests.Last(x => x.Name == 7).Data.Length);
            // The expected trigger takes the delay that the firmware can return, so the rest of
            // the fields must match exactly.
            trigger.RepeatDelay = readDelay;
            Assert.Equal(trigger, board.BarometerTriggers[2].Value);
        }

        [Theory]
        [InlineData(5)]
        [InlineData(2)]
        public async Task SequencedReply_CorruptPartThrowsBoardException(int corruptedByte)
        {
            // Byte 5 is the first data byte of a reply part (breaking the checksum), byte 2 its
            // status.
            var (device, board) = await BoardPeripheralTests.StartBoardAsync();
            // Writing first gives the read 64 bytes to return, which arrive as a reply in several
            // parts.
            await board.UserInfo.WriteAsync(new byte[64]);
            device.ReplyFilter = reply =>
            {
                // Only a reply whose byte 1 has 01 in its top two bits and whose byte 3 is 1 is
                // altered, so one part is damaged and the others stay intact.
                if (reply[1] >> 6 == 1 && reply[3] == 1)
                {
                    reply[corruptedByte] ^= 0x40;
                }
                return reply;
            };

            await Assert.ThrowsAsync<BoardException>(() => board.UserInfo.ReadAsync());
        }

        [Fact]
        public async Task Streams_ShortPayloadsDroppedAndNaNZeroed()
        {
            var (device, board) = await BoardPeripheralTests.StartBoardAsync();
            var received = new List<BoardStreamEventArgs>();
            board.StreamReceived += (sender, e) => received.Add(e);

            // Three floats for a quaternion and two for a gyro vector are too short, so both are
            // dropped without an event; only the NaN altitude arrives, as 0.
            device.PushSample(BoardStreamType.TaredQuaternion, 0.5f, 0.1f, 0.2f);
            device.PushSample(BoardStreamType.GyroRate, 1f, 2f);
            device.PushSample(BoardStreamType.TaredAltitude, float.NaN);

            await SuiteFixture.Until(() => received.Count == 1);
            var value = Assert.IsType<BoardFloatValueEventArgs>(received[0]);
            Assert.Equal((BoardStreamType.TaredAltitude, 0f), (value.StreamType, value.Value));
        }

        [Fact]
        public async Task StreamTimeslots_OverMaximumRejectedBeforeSending()
        {
            var (device, board) = await BoardPeripheralTests.StartBoardAsync();
            var sent = device.Requests.Count;

            // With TaredQuaternion at 20, a SensorsState of 11 is over the limit and 10 is within
            // it. The count rising by one shows that the rejected write sent nothing.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => board.StreamTimeslots.WriteAsync(new StreamTimeslots { TaredQuaternion = 20, SensorsState = 11 }));
            await board.StreamTimeslots.WriteAsync(new StreamTimeslots { TaredQuaternion = 20, SensorsState = 10 });

            Assert.Equal(sent + 1, device.Requests.Count);
        }
    }
}
