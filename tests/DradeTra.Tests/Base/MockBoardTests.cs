/*
 * Exercises the mock board central and the mock board peripheral without hardware. The central
 * test checks that one scan inserts four mock boards and that each board's stored user info
 * decodes to its own body position. The streaming test writes timeslots before starting a board
 * and checks that the samples it streams follow them. The register test checks that the mock keeps
 * written values and raises one property change for each register access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Tests.Model;
using QuateDex.Base.Board;
using QuateDex.Base.Board.Mock;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Base
{
    public class MockBoardTests
    {
        [Fact]
        public async Task CentralStartScan_ListsFourBoardsWithUserInfoOfTheirPositions()
        {
            var central = new BoardCentralMock();
            var scans = new List<ScanEventArgs>();
            PeripheralsEventArgs change = null;
            // Every scan event is kept, but only the last peripherals change is held in change.
            central.ScanChanged += (s, e) => scans.Add(e);
            central.PeripheralsChanged += (s, e) => change = e;

            central.StartScan(new ScanOptions());
            central.StopScan();

            // Starting and stopping give exactly two scan events, on then off.
            Assert.Equal(new[] { true, false }, scans.Select(x => x.IsScan));
            Assert.Equal(4, change.Inserted.Length);
            Assert.Empty(change.Deleted);
            Assert.Equal(change.Inserted, central.Peripherals);
            var boards = central.Peripherals.Cast<BoardPeripheralMock>().ToArray();
            Assert.Equal(4, boards.Select(x => x.Id).Distinct().Count());
            // User info arrives after the scan, so the test waits until every board holds a full
            // 64-byte encoding, the size ToolsTests checks for the coder.
            await SuiteFixture.Until(() => boards.All(x => x.UserInfo.Value.Length == 64));
            var coder = new BoardUserInfoCoder();
            // The boards' order in Peripherals is fixed: LeftGlove, LeftSensor, RightGlove,
            // RightSensor.
            Assert.Equal(
                new[] { BoardBodyPosition.LeftGlove, BoardBodyPosition.LeftSensor, BoardBodyPosition.RightGlove, BoardBodyPosition.RightSensor },
                boards.Select(x => coder.Decode(x.UserInfo.Value).Position));
            // The third board, at index 2, holds exactly the preferred RightGlove user info, not
            // just its position.
            Assert.True(BoardBodyPosition.RightGlove.PreferredUserInfo().Equals(coder.Decode(boards[2].UserInfo.Value)));
        }

        [Fact]
        public async Task StartedBoard_ReportsConnected_AndStreamsWhatTimeslotsAsk()
        {
            var board = new BoardPeripheralMock();
            var samples = new ConcurrentQueue<BoardStreamEventArgs>();
            var changes = new ConcurrentQueue<string>();
            board.StreamReceived += (s, e) => samples.Enqueue(e);
            board.PropertyChanged += (s, e) => changes.Enqueue(e.PropertyName);
            // Timeslots are written before StartAsync, so streaming starts with them. With weights
            // 2, 1 and 1 and every other stream left at zero, the first four samples are expected
            // to be two tared quaternions, one sensors state and one altitude.
            await board.StreamTimeslots.WriteAsync(new StreamTimeslots { TaredQuaternion = 2, SensorsState = 1, AbsoluteAltitude = 1 });

            await board.StartAsync();
            Assert.Equal(PeripheralStatus.Connected, board.Status);
            Assert.Contains(PeripheralProperty.Status, changes);
            await SuiteFixture.Until(() => samples.Count >= 4);
            await board.StopAsync();

            Assert.Equal(PeripheralStatus.Disconnected, board.Status);
            var byType = samples.Take(4).ToLookup(x => x.StreamType);
            Assert.Equal(2, byType[BoardStreamType.TaredQuaternion].Count());
            // Each streamed quaternion has unit length to four decimal places.
            Assert.All(byType[BoardStreamType.TaredQuaternion], x => Assert.Equal(1f, ((BoardQuaternionEventArgs)x).Value.Length, 4));
            Assert.Equal(BoardDescriptor.SensorsCount, Assert.IsType<BoardFloatSequenceEventArgs>(Assert.Single(byType[BoardStreamType.SensorsState])).Value.Length);
            Assert.InRange(Assert.IsType<BoardFloatValueEventArgs>(Assert.Single(byType[BoardStreamType.AbsoluteAltitude])).Value, -1f, 1f);
            // Linear acceleration had no timeslot, so none of its samples may appear.
            Assert.DoesNotContain(samples, x => x.StreamType == BoardStreamType.LinearAcceleration);
        }

        [Fact]
        public async Task Registers_KeepWhatIsWritten()
        {
            var board = new BoardPeripheralMock("RensaRen 9");
            var changes = new List<string>();
            board.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            var link = new MotionLink { IsEnabled = true, RealAxis = new Vector3f(1, 0, 0), VirtualAxis = 1, Factor = 2, AxisMode = AxisMode.Euler };
            var trigger = KeyTrigger.Empty;
            trigger.IsEnabled = true;
            trigger.Keys[0] = 7;

            await board.MouseMotionLinks[1].WriteAsync(link);
            await board.SensorTriggers[2, 1].WriteAsync(trigger);
            await board.SerialNumber.WriteAsync("XY");
            await board.ImuConfig.WriteAsync(ImuConfig.Default);
            // Even a read raises a property change; the mock's battery level is 20.
            await board.BatteryLevel.ReadAsync();

            Assert.Equal("RensaRen 9", board.Name);
            Assert.Equal(link, board.MouseMotionLinks[1].Value);
            Assert.Equal(MotionLink.Empty, board.MouseMotionLinks[0].Value);
            Assert.Equal(trigger, board.SensorTriggers[2, 1].Value);
            Assert.Equal(KeyTrigger.Empty, board.SensorTriggers[2, 0].Value);
            Assert.Equal("XY", board.SerialNumber.Value);
            Assert.Equal(ImuConfig.Default, board.ImuConfig.Value);
            Assert.Equal(20, board.BatteryLevel.Value);
            // Change names are the register family's name, not the cell's index, in the order of
            // the accesses.
            Assert.Equal(new[] { "MouseMotionLink", "SensorTrigger", "SerialNumber", "ImuConfig", "BatteryLevel" }, changes);
            Assert.Equal(BoardDescriptor.SensorsCount, board.SensorTriggers.Width);
            Assert.Equal(BoardDescriptor.BarometerTriggersCount, board.BarometerTriggers.Count);
        }
    }
}
