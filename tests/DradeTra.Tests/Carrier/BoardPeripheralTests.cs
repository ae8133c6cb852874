/*
 * Drives the Carrier's board peripheral end to end. BoardFactory wraps a BoardAdapterStub holding
 * BoardDeviceStub instances, and each test works through the resulting IBoardPeripheral while
 * checking the stub's recorded Requests, registers and pushed samples. StartBoardAsync is the
 * shared setup, also used by BoardProtocolTests: it scans, waits for the single peripheral, starts
 * it and waits for Connected. Scanning, connecting, samples and notices all arrive asynchronously,
 * so checks wait through SuiteFixture.Until before asserting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DradeTra.Tests.Model;
using QuateDex.BLE;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Carrier;
using QuateDex.Carrier.Board;
using QuateDex.Stubs.BoardDevice;
using Xunit;

namespace DradeTra.Tests.Carrier
{
    /// <summary>
    /// The board jobs of the Carrier, run through BoardFactory against the board stand-in.
    /// </summary>
    public class BoardPeripheralTests
    {
        /// <summary>
        /// The name "RalberelGlove 1" and serial "SN-0042" given here are what later tests expect
        /// to read back; firmware defaults to "181".
        /// </summary>
        internal static async Task<(BoardDeviceStub Device, IBoardPeripheral Board)> StartBoardAsync(string firmware = "181")
        {
            var device = new BoardDeviceStub("RalberelGlove 1", firmware, "SN-0042");
            var central = new BoardFactory(new BoardAdapterStub(device)).GetBoardCentral();
            central.StartScan(new ScanOptions());
            // Peripherals fills asynchronously, so index 0 is read only after the count reaches
            // one.
            await SuiteFixture.Until(() => central.Peripherals.Count == 1);
            var board = (IBoardPeripheral)central.Peripherals[0];
            await board.StartAsync();
            // Awaiting StartAsync is not taken as proof of connection; the test waits for the
            // Connected status separately.
            await SuiteFixture.Until(() => board.Status == PeripheralStatus.Connected);
            return (device, board);
        }

        [Fact]
        public async Task Scan_TakesOneBoardPeripheralPerBoardDevice()
        {
            // Of three devices only the two RalberelGlove ones are expected to become peripherals;
            // the Headset device is left out.
            var adapter = new BoardAdapterStub(
                new BoardDeviceStub("RalberelGlove 1", "181", "A"),
                new BoardDeviceStub("Headset 7", "181", "B"),
                new BoardDeviceStub("RalberelGlove 2", "181", "C"));
            var central = new BoardFactory(adapter).GetBoardCentral();
            var inserted = new List<IPeripheralBase>();
            central.PeripheralsChanged += (sender, e) => inserted.AddRange(e.Inserted);

            central.StartScan(new ScanOptions());

            await SuiteFixture.Until(() => inserted.Count == 2);
            // Names are sorted before comparing because the order of insertion is not fixed.
            Assert.Equal(new[] { "RalberelGlove 1", "RalberelGlove 2" }, central.Peripherals.Select(x => x.Name).OrderBy(x => x));
            Assert.All(central.Peripherals, x => Assert.IsAssignableFrom<IBoardPeripheral>(x));
        }

        [Fact]
        public async Task StartAndStop_ConnectsAfterFirmwareReadAndDisconnects()
        {
            var (device, board) = await StartBoardAsync("191");

            Assert.Equal(191, board.FirmwareVersion.Major);
            // The first request the board sends after starting is named 6 with data 0E00, and it
            // happens before the Connected status that StartBoardAsync waited for.
            Assert.Equal((6, "0E00"), (device.Requests[0].Name, Convert.ToHexString(device.Requests[0].Data)));
            Assert.Equal(ConnectionStatus.Connected, device.ConnectionStatus);

            await board.StopAsync();

            Assert.Equal(ConnectionStatus.Disconnected, device.ConnectionStatus);
            Assert.Equal(PeripheralStatus.Disconnected, board.Status);
            // After StopAsync, register access fails with BoardException instead of waiting on a
            // gone connection.
            await Assert.ThrowsAsync<BoardException>(() => board.MagnetismUsed.ReadAsync());
        }

        [Fact]
        public async Task Registers_WrittenValuesReadBack()
        {
            var (device, board) = await StartBoardAsync();
            var imu = ImuConfig.Default;
            imu.TickTime = 5000;
            imu.GyroScale = GyroScale.DPS500;
            var trigger = new KeyTrigger { IsEnabled = true, Target = KeyTarget.Joystick, Limit = 3, MinValue = 0.25f, MaxValue = 0.75f, Keys = new short[] { 4, 5, 6, 0, 0, 0 }, RepeatDelay = 0.5 };
            // Temperature is only read, so its register 17 is preset directly on the stub as the
            // bytes of 36.5f.
            device.SetRegister(17, BitConverter.GetBytes(36.5f));

            await board.MagnetismUsed.WriteAsync(true);
            await board.ImuConfig.WriteAsync(imu);
            await board.SensorTriggers[1, 0].WriteAsync(trigger);
            // The reads come after all writes, so each asserted Value comes from a read round trip
            // through the device.
            await board.MagnetismUsed.ReadAsync();
            await board.ImuConfig.ReadAsync();
            await board.SensorTriggers[1, 0].ReadAsync();
            await board.Temperature.ReadAsync();
            await board.SerialNumber.ReadAsync();

            Assert.True(board.MagnetismUsed.Value);
            Assert.Equal(imu, board.ImuConfig.Value);
            Assert.Equal(trigger, board.SensorTriggers[1, 0].Value);
            Assert.Equal(36.5f, board.Temperature.Value);
            Assert.Equal("SN-0042", board.SerialNumber.Value);
            // Sensor 1, trigger 0 sits at 4178; 33 bytes went out in parts and came back whole.
            Assert.Contains(device.Requests, x => x.Name == 7 && Convert.ToHexString(x.Data, 0, 2) == "5210" && x.Data.Length == 33);
        }

        /// <summary>
        /// Firmware 177 and 178 sit on each side of the gate, so the boundary itself is tested.
        /// </summary>
        [Theory]
        [InlineData("177", false)]
        [InlineData("178", true)]
        public async Task Registers_GatedByFirmware178(string firmware, bool available)
        {
            var (device, board) = await StartBoardAsync(firmware);
            var sent = device.Requests.Count;

            // The write is started but not awaited yet, so in the gated case its failed Task is
            // handed to ThrowsAsync below.
            var write = board.AutoSleepDisabled.WriteAsync(true);

            if (available)
            {
                await write;
                Assert.Equal(sent + 1, device.Requests.Count);
            }
            else
            {
                await Assert.ThrowsAsync<BoardException>(() => write);
                await Assert.ThrowsAsync<BoardException>(() => board.ImuConfig.ReadAsync());
                // An unchanged request count shows the firmware gate rejects the write and the
                // read before anything is sent.
                Assert.Equal(sent, device.Requests.Count);
            }
        }

        [Fact]
        public async Task Registers_UserInfoTakesExactly64Bytes()
        {
            var (device, board) = await StartBoardAsync();
            // Bytes 1 to 64 make any shifted or dropped byte visible in the final comparison.
            var info = Enumerable.Range(1, 64).Select(x => (byte)x).ToArray();

            // A 63-byte array is refused with ArgumentOutOfRangeException; only exactly 64 bytes
            // are accepted.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => board.UserInfo.WriteAsync(new byte[63]));
            await board.UserInfo.WriteAsync(info);
            await board.UserInfo.ReadAsync();

            Assert.Equal(info, board.UserInfo.Value);
        }

        [Fact]
        public async Task Registers_BoardErrorStatusThrowsBoardException()
        {
            var (device, board) = await StartBoardAsync();

            // Battery voltage is read-only on the board, which answers RegisterIsReadOnly.
            var voltage = (IWritableRegister<float>)board.BatteryVoltage;

            // The cast reaches a write that the board itself refuses, and that error status comes
            // back as BoardException.
            await Assert.ThrowsAsync<BoardException>(() => voltage.WriteAsync(3.7f));
        }

        [Fact]
        public async Task Commands_ReachTheBoardAsTheirNumberedRequests()
        {
            var (device, board) = await StartBoardAsync();
            var sent = device.Requests.Count;

            await board.TareAsync();
            await board.ResetImuFilterAsync();
            await board.CalibrateGyroAsync();
            // CalibrateBaroAsync is reached through the concrete BoardPeripheral because the
            // interface does not carry it.
            await ((BoardPeripheral)board).CalibrateBaroAsync();
            await board.CommitChangesAsync();
            await board.RebootBoardAsync();
            await board.BootToDFUAsync();
            await board.ResetSettingsAsync();
            await board.SetConnectionIntervalAsync(8000);

            var requests = device.Requests.Skip(sent).Select(x => x.Name + ":" + Convert.ToHexString(x.Data));
            // Requests must arrive in call order with these names and payloads;
            // SetConnectionIntervalAsync(8000) sends 0A00, which is 10 as a little-endian 16-bit
            // number, not 8000 itself.
            Assert.Equal(new[] { "2:", "3:", "4:", "5:", "8:EA", "1:DA", "9:DA", "16:D0B6D0BED0BFD0B0", "11:0A00" }, requests);
        }

        [Fact]
        public async Task BatteryLevel_ReadFromBatteryService()
        {
            var (device, board) = await StartBoardAsync();
            // The level is changed on the stub after connecting, so the read has to query the
            // device again.
            device.BatteryLevel = 57;

            await board.BatteryLevel.ReadAsync();

            Assert.Equal(57, board.BatteryLevel.Value);
        }

        [Fact]
        public async Task Streams_PushedSamplesArriveAsEventArgs()
        {
            var (device, board) = await StartBoardAsync();
            var received = new List<BoardStreamEventArgs>();
            board.StreamReceived += (sender, e) => received.Add(e);
            var sensors = new[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f };

            device.PushSample(BoardStreamType.TaredQuaternion, 0.5f, 0.1f, 0.2f, 0.3f);
            device.PushSample(BoardStreamType.GyroRate, 1f, -2f, 3f);
            device.PushSample(BoardStreamType.Pressure, 101.3f);
            device.PushSample(BoardStreamType.SensorsState, sensors);

            await SuiteFixture.Until(() => received.Count == 4);
            // The first pushed float 0.5 ends up last in Quaternionf, the W slot, while the other
            // three become X, Y and Z.
            Assert.Equal(new Quaternionf(0.1f, 0.2f, 0.3f, 0.5f), Assert.IsType<BoardQuaternionEventArgs>(received[0]).Value);
            var vector = Assert.IsType<BoardFloatVectorEventArgs>(received[1]);
            Assert.Equal((BoardStreamType.GyroRate, new Vector3f(1f, -2f, 3f)), (vector.StreamType, vector.Value));
            Assert.Equal(101.3f, Assert.IsType<BoardFloatValueEventArgs>(received[2]).Value);
            var decoded = Assert.IsType<BoardFloatSequenceEventArgs>(received[3]).Value;
            // Readings are packed logarithmically in 12 bits, so each comes back within 0.2 %.
            Assert.All(sensors.Zip(decoded), x => Assert.InRange(x.Second, x.First * 0.998f, x.First * 1.002f));
        }

        [Fact]
        public async Task PropertyChangeNotice_RaisesPropertyChangedNotRead()
        {
            var (device, board) = await StartBoardAsync();
            var changes = new List<PropertyChangedEventArgs>();
            board.PropertyChanged += (sender, e) => changes.Add(e);

            // The first and third flags produce the EmulationState and Temperature notices; the
            // last test shows that the third flag alone gives Temperature.
            device.RaisePropertyChange(true, false, true);

            await SuiteFixture.Until(() => changes.Count >= 2);
            Assert.Equal(new[] { "EmulationState", "Temperature" }, changes.Select(x => x.PropertyName));
            // WasRead false marks these as changes announced by the board, not answers to reads.
            Assert.All(changes, x => Assert.False(((PeripheralPropertyChangedEventArgs)x).WasRead));
            // The notice is expected to lead the peripheral to send a request named 12.
            Assert.Contains(device.Requests, x => x.Name == 12);
        }

        [Fact]
        public async Task Reconnect_DeliversEachSampleAndNoticeOnce()
        {
            var (device, board) = await StartBoardAsync();
            // The device drops the link itself, and the peripheral must move to Connecting on its
            // own.
            device.Disconnect();
            await SuiteFixture.Until(() => board.Status == PeripheralStatus.Connecting);
            device.Connect(new ConnectionConfig());
            await SuiteFixture.Until(() => board.Status == PeripheralStatus.Connected);
            var samples = 0;
            var notices = new List<string>();
            // Handlers are attached only after reconnecting, so any doubled subscription from the
            // reconnect would show as extra counts.
            board.StreamReceived += (sender, e) => samples++;
            board.PropertyChanged += (sender, e) => notices.Add(e.PropertyName);

            device.PushSample(BoardStreamType.Pressure, 101.3f);
            device.RaisePropertyChange(false, false, true);

            await SuiteFixture.Until(() => samples > 0 && notices.Count > 0);
            // The pause gives duplicate deliveries time to arrive before the counts of exactly one
            // are checked.
            await Task.Delay(300);
            Assert.Equal(1, samples);
            Assert.Equal(new[] { "Temperature" }, notices);
        }
    }
}
