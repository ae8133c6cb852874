/*
 * Wraps a Bluetooth LE board device as a peripheral and exposes its settings, measurements,
 * mappings and sensor setup as typed registers. Each register gets a numeric address, a coder and
 * a callback that fetches the current request stream. The stream is built only once the device
 * reports a connection, so the registers and commands work after that point. During connection
 * handling the board and battery services are resolved, the request stream is created, and stream
 * and property-change notifications are subscribed. The firmware version is then read. Incoming
 * stream packets are decoded into typed event args and raised through StreamReceived;
 * property-change indications are turned into PropertyChanged events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using QuateDex.BLE;
using QuateDex.Base.Core;
using QuateDex.Base.Board;
using QuateDex.Carrier.Peripheral;
using QuateDex.Base.Peripheral;

using System.ComponentModel;
using System.Threading;

namespace QuateDex.Carrier.Board
{
    public sealed class BoardPeripheral : IPeripheralDevice, IBoardPeripheral
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private readonly SynchronizationContext runContext;

        /// <summary>
        /// Read during connection handling before Status becomes Connected; the same register
        /// instance is handed to every KeyTriggerCoder and to the version-based availability
        /// checks.
        /// </summary>
        private readonly IReadableRegister<FirmwareVersion> firmwareVersion;

        private readonly IDevice device;

        /// <summary>
        /// Created in HandlePeripheralConnectionAsync and cancelled and cleared in StopAsync; every
        /// command and register access goes through it, so none of them can work before a
        /// connection has been handled.
        /// </summary>
        private BoardStream readWriteStream;

        /// <summary>
        /// Set during connection handling together with batteryService;
        /// UnsubscribeFromStreamNotifications reads it, so StopAsync clears it only after
        /// unsubscribing.
        /// </summary>
        private IService boardService;

        private IService batteryService;

        /// <summary>
        /// Only subscribed when the characteristic advertises Indicate, but it must exist for
        /// connection handling to succeed.
        /// </summary>
        private ICharacteristic propertyChangeCharacteristic;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised once per decoded stream packet; the args type depends on the stream type:
        /// quaternion, float, vector or float sequence.
        /// </summary>
        public event BoardStreamEventHandler StreamReceived;

        #region IBoardPeripheral

        public IDevice Device => device;

        public FirmwareVersion FirmwareVersion => firmwareVersion.Value;

        #region BoardCommon

        public IWritableRegister<bool> MagnetismUsed { get; }

        public IWritableRegister<bool> AutoGyroBiasUsed { get; }

        public IWritableRegister<bool> AutoGyroBiasTared { get; }

        public IWritableRegister<bool> EmulationState { get; }

        public IWritableRegister<bool> AutoSleepDisabled { get; }

        public IWritableRegister<StreamTimeslots> StreamTimeslots { get; }

        public IWritableRegister<EmulationModes> EmulationModes { get; }

        public IWritableRegister<string> SerialNumber { get; }

        public IWritableRegister<byte[]> UserInfo { get; }

        public IWritableRegister<BoardColor> IndicatorColor { get; }

        #endregion
        #region BoardMeasurements

        public IReadableRegister<int> BatteryLevel { get; }

        public IReadableRegister<float> BatteryVoltage { get; }

        public IReadableRegister<float> Temperature { get; }

        public IWritableRegister<ImuConfig> ImuConfig { get; }

        public IWritableRegister<CalibrationConfig> MagnetometerCalibration { get; }

        public IWritableRegister<CalibrationConfig> AccelerometerCalibration { get; }

        public IWritableRegister<CalibrationConfig> GyroCalibration { get; }

        #endregion
        #region BoardMappings

        public IReadOnlyList<IWritableRegister<MotionLink>> MouseMotionLinks { get; }

        public IReadOnlyList<IWritableRegister<MotionLink>> JoystickMotionLinks { get; }

        #endregion
        #region BoardSensors

        public IReadOnlyList<IWritableRegister<SensorDescriptor>> SensorDescriptors { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> SensorTriggers { get; }

        public IReadOnlyList<IWritableRegister<AccelAxisInfo>> AccelAxisInfos { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> AccelTriggers { get; }

        public IReadOnlyList<IWritableRegister<InputAxisInfo>> InputAxisInfos { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> InputAxisTriggers { get; }

        public IReadOnlyList<IWritableRegister<KeyTrigger>> BarometerTriggers { get; }

        #endregion
        #endregion

        #region PeripheralBase

        /// <summary>
        /// Derived from the device UUID, so it stays stable across reconnects of the same device.
        /// </summary>
        public string Id => device.Uuid.ToString();

        public string Name => device.Name;

        /// <summary>
        /// Moves to Connecting in StartAsync or while the device is not connected, to Connected
        /// only after the firmware version read succeeds, and to Disconnected at the end of
        /// StopAsync.
        /// </summary>
        public PeripheralStatus Status { get; private set; }

        #endregion

        /// <summary>
        /// Subscribes to connection status changes before any register exists, so a later connect
        /// event always runs HandlePeripheralConnectionAsync.
        /// </summary>
        public BoardPeripheral(IDevice device)
        {
            this.device = device;
            this.device.ConnectionStatusChanged += Device_ConnectionStatusChanged;

            runContext = SynchronizationContext.Current;

            // Each register pairs an initial value with a numeric address and a coder; nothing is
            // read from the board here.
            firmwareVersion            = GetBoardRegister(new FirmwareVersion(0), 14, nameof(FirmwareVersion), new FirmwareVersionCoder());

            MagnetismUsed              = GetBoardRegister(false, 1, nameof(MagnetismUsed), new BoolCoder());
            AutoGyroBiasUsed           = GetBoardRegister(false, 512, nameof(AutoGyroBiasUsed), new BoolCoder());
            AutoGyroBiasTared          = GetBoardRegister(false, 513, nameof(AutoGyroBiasTared), new BoolCoder());
            // This register and ImuConfig are made available through a check against the firmware
            // version register and a minimum version; the others use constant availability.
            AutoSleepDisabled          = GetBoardRegister(false, 257, nameof(AutoSleepDisabled), new BoolCoder(), new BoardVersionAvailability(firmwareVersion, new FirmwareVersion(178)));
            EmulationState             = GetBoardRegister(false, 256, nameof(EmulationState), new BoolCoder());
            EmulationModes             = GetBoardRegister(new EmulationModes(), 2, nameof(EmulationModes), new BinaryCoder<EmulationModes>());
            // The validator rejects a timeslot layout whose IsExceedTimeslots flag is set by
            // throwing ArgumentOutOfRangeException.
            StreamTimeslots            = GetBoardRegister(new StreamTimeslots(), 3, nameof(StreamTimeslots), new BinaryCoder<StreamTimeslots>(timeslots =>
            {
                if (timeslots.IsExceedTimeslots) { throw new ArgumentOutOfRangeException(nameof(timeslots), "Timeslots is exceed of maximum allowed ones"); }
            }));
            SerialNumber               = GetBoardRegister("", 15, nameof(SerialNumber), new ASCIICoder());
            // Writes are validated to exactly 64 bytes; any other length throws
            // ArgumentOutOfRangeException.
            UserInfo                   = GetBoardRegister(new byte[0], 20, nameof(UserInfo), new PasstroughCoder(userInfo =>
            {
                if (userInfo.Length != 64) { throw new ArgumentOutOfRangeException(nameof(userInfo), "Allowed only 64 bytes user info"); }
            }));
            IndicatorColor             = GetBoardRegister(new BoardColor(), 13, nameof(IndicatorColor), new BinaryCoder<BoardColor>());

            // Battery level is not a board register: its reader queries the battery service
            // characteristic, and writing always throws NotSupportedException.
            BatteryLevel               = new NotifiableRegister<int>(0, nameof(BatteryLevel), BatteryLevelReadAsync, x => throw new NotSupportedException(), NotifyPropertyChanged);
            BatteryVoltage             = GetBoardRegister(default(float), 12, nameof(BatteryVoltage), new BinaryCoder<float>());
            Temperature                = GetBoardRegister(default(float), 17,    nameof(Temperature), new BinaryCoder<float>());
            ImuConfig                  = GetBoardRegister(QuateDex.Base.Board.ImuConfig.Default, 1024, nameof(ImuConfig), new BinaryCoder<ImuConfig>(), new BoardVersionAvailability(firmwareVersion, new FirmwareVersion(178)));
            MagnetometerCalibration    = GetBoardRegister(new CalibrationConfig(), 336, nameof(MagnetometerCalibration), new BinaryCoder<CalibrationConfig>());
            AccelerometerCalibration   = GetBoardRegister(new CalibrationConfig(), 337, nameof(AccelerometerCalibration), new BinaryCoder<CalibrationConfig>());
            GyroCalibration            = GetBoardRegister(new CalibrationConfig(), 338, nameof(GyroCalibration), new BinaryCoder<CalibrationConfig>());

            // Motion links occupy consecutive addresses, so mouse link 3 is at 4097 + 3 = 4100 and
            // joystick link 0 is at 4129.
            MouseMotionLinks           = ArrayExtensions.Filled(BoardDescriptor.MouseMotionLinksCount, index => GetBoardRegister(MotionLink.Empty, (ushort)(4097 + index), "MouseMotionLink", new BinaryCoder<MotionLink>()));
            JoystickMotionLinks        = ArrayExtensions.Filled(BoardDescriptor.JoystickMotionLinksCount, index => GetBoardRegister(MotionLink.Empty, (ushort)(4129 + index), "JoystickMotionLink", new BinaryCoder<MotionLink>()));

            // Each sensor owns a block of 16 addresses: its descriptor sits at the block start and
            // its triggers follow from offset 1. For example, sensor 2 has its descriptor at 4161
            // + 32 = 4193 and trigger 0 at 4194.
            SensorDescriptors          = ArrayExtensions.Filled(BoardDescriptor.SensorsCount, index => GetBoardRegister(new SensorDescriptor(), (ushort)(4161 + index * 16), "SensorDescriptor", new BinaryCoder<SensorDescriptor>()));
            SensorTriggers             = new Grid<IWritableRegister<KeyTrigger>>(BoardDescriptor.SensorsCount, BoardDescriptor.SensorTriggersCount, (x, y) => GetBoardRegister(KeyTrigger.Empty, (ushort)(4161 + x * 16 + 1 + y), "SensorTrigger", new KeyTriggerCoder(firmwareVersion)));

            // Accelerometer axes and input axes below use the same 16-address block layout as
            // sensors, starting at 4609 and 4353.
            AccelAxisInfos             = ArrayExtensions.Filled(BoardDescriptor.AccelAxisCount, index => GetBoardRegister(new AccelAxisInfo(), (ushort)(4609 + index * 16), "AccelAxisInfo", new BinaryCoder<AccelAxisInfo>()));
            AccelTriggers              = new Grid<IWritableRegister<KeyTrigger>>(BoardDescriptor.AccelAxisCount, BoardDescriptor.AccelTriggersCount, (x, y) => GetBoardRegister(KeyTrigger.Empty, (ushort)(4609 + x * 16 + 1 + y), "AccelTrigger", new KeyTriggerCoder(firmwareVersion)));

            InputAxisInfos             = ArrayExtensions.Filled(BoardDescriptor.TurnAxisCount, index => GetBoardRegister(new InputAxisInfo(), (ushort)(4353 + index * 16), "InputAxisInfo", new BinaryCoder<InputAxisInfo>()));
            InputAxisTriggers          = new Grid<IWritableRegister<KeyTrigger>>(BoardDescriptor.TurnAxisCount, BoardDescriptor.InputAxisTriggersCount, (x, y) => GetBoardRegister(KeyTrigger.Empty, (ushort)(4353 + x * 16 + 1 + y), "TurnTrigger", new KeyTriggerCoder(firmwareVersion)));

            // Barometer triggers use consecutive addresses starting at 4865, one per trigger.
            BarometerTriggers          = ArrayExtensions.Filled(BoardDescriptor.BarometerTriggersCount, index => GetBoardRegister(KeyTrigger.Empty, (ushort)(4865 + index), "BarometerTrigger", new KeyTriggerCoder(firmwareVersion)));
        }

        /// <summary>
        /// Connection handling runs first in case the device is already connected; otherwise it
        /// only marks Status as Connecting. Connect with AutoConnect then lets the later status
        /// change event finish the setup.
        /// </summary>
        public async Task StartAsync()
        {
            logger.Debug($"Starting peripheral {Id}");

            Status = PeripheralStatus.Connecting;

            await HandlePeripheralConnectionAsync();

            var config = new ConnectionConfig { AutoConnect = true };
            device.Connect(config);
        }

        /// <summary>
        /// The teardown order matters: the stream is cancelled first, and stream notifications are
        /// unsubscribed while boardService is still set, because the unsubscribe looks the
        /// characteristic up through it.
        /// </summary>
        public async Task StopAsync()
        {
            logger.Trace($"Stopping peripheral {Id}");

            if (readWriteStream != null)
            {
                readWriteStream.Cancel();
                readWriteStream = null;
            }

            if (boardService != null)
            {
                await UnsubscribeFromStreamNotifications();
                boardService = null;
            }

            batteryService = null;

            if (propertyChangeCharacteristic != null)
            {
                propertyChangeCharacteristic.ValueChanged -= PropertyChangeCharacteristic_ValueChanged;
                await propertyChangeCharacteristic.DisableNotificationsAsync();
                propertyChangeCharacteristic = null;
            }

            device.Disconnect();

            logger.Debug($"Stopped peripheral {Id}");

            Status = PeripheralStatus.Disconnected;
        }

        /// <summary>
        /// Like the other commands below, this sends a numbered request over the request stream and
        /// discards the response bytes.
        /// </summary>
        public async Task RebootBoardAsync()
        {
            logger.Info("Rebooting board");

            var arg = new byte[] { 0xDA };
            await SendRequestAsync(1, arg);
        }

        public async Task TareAsync()
        {
            logger.Info("Taring board");
            await SendRequestAsync(2);
        }

        public async Task ResetImuFilterAsync()
        {
            logger.Info("Resetting filter");
            await SendRequestAsync(3);
        }

        public async Task CalibrateGyroAsync()
        {
            logger.Info("Calibrating gyro");
            await SendRequestAsync(4);
        }

        public async Task CalibrateBaroAsync()
        {
            logger.Info("Calibrating baro");
            await SendRequestAsync(5);
        }

        /// <summary>
        /// Sends request 8 with a one-byte argument.
        /// </summary>
        public async Task CommitChangesAsync()
        {
            logger.Info("Commiting changes to board");

            var arg = new byte[] { 0xEA };
            await SendRequestAsync(8, arg);
        }

        public async Task BootToDFUAsync()
        {
            logger.Info("Booting to DFU");

            var arg = new byte[] { 0xDA };
            await SendRequestAsync(9, arg);
        }

        /// <summary>
        /// The eight-byte argument is sent unchanged with request 16.
        /// </summary>
        public async Task ResetSettingsAsync()
        {
            logger.Info("Resetting board settings to factory defaults");

            var arg = new byte[] { 0xD0, 0xB6, 0xD0, 0xBE, 0xD0, 0xBF, 0xD0, 0xB0 };
            await SendRequestAsync(16, arg);
        }

        /// <summary>
        /// Also called from the property-change handler before it raises notifications for the
        /// changed properties.
        /// </summary>
        public async Task ClearPropertiesChangesAsync()
        {
            logger.Info("Clearing properties changes");
            await SendRequestAsync(12);
        }

        /// <summary>
        /// The value is divided by 800, truncated to an unsigned 16-bit integer, and sent as its
        /// BitConverter bytes, which follow the machine's byte order.
        /// </summary>
        public Task SetConnectionIntervalAsync(float value)
        {
            logger.Info($"Updating connection interval to {value}");

            var arg = BitConverter.GetBytes((ushort)(value / 800f));
            return SendRequestAsync(11, arg);
        }

        /// <summary>
        /// Disposes only the underlying device; streams and subscriptions are released by
        /// StopAsync.
        /// </summary>
        public void Dispose()
        {
            device.Dispose();
        }

        #region NotifyPropertyChanged

        /// <summary>
        /// The register gets GetStream as a delegate rather than the stream itself, so it always
        /// sees the stream current at call time and not the null field present during construction.
        /// </summary>
        private BoardRegister<T> GetBoardRegister<T>(T value, ushort registerName, string propertyName, IBoardCoder<T> boardCoder, IBoardAvailability availability)
        {
            return new BoardRegister<T>(value, registerName, propertyName, NotifyPropertyChanged, GetStream, boardCoder, availability);
        }

        /// <summary>
        /// Overload for registers that are always available.
        /// </summary>
        private BoardRegister<T> GetBoardRegister<T>(T value, ushort registerName, string propertyName, IBoardCoder<T> boardCoder)
        {
            return GetBoardRegister(value, registerName, propertyName, boardCoder, new BoardConstantAvailability(true));
        }

        private BoardStream GetStream()
        {
            return readWriteStream;
        }

        /// <summary>
        /// Requires readWriteStream to have been created by connection handling.
        /// </summary>
        private async Task<byte[]> SendRequestAsync(byte name, byte[] data)
        {
            return await readWriteStream.SendRequestAsync(name, data);
        }

        private async Task<byte[]> SendRequestAsync(byte name)
        {
            return await readWriteStream.SendRequestAsync(name, new byte[] { });
        }

        /// <summary>
        /// Needs at least 16 bytes, read as four floats. The float at offset 0 is passed last to
        /// the Quaternionf constructor, after those at offsets 4, 8 and 12. Shorter payloads are
        /// dropped without an event.
        /// </summary>
        private void DecodeQuaternion(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= 16)
            {
                var quat = new Quaternionf(BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8), BitConverter.ToSingle(data, 12), BitConverter.ToSingle(data, 0));
                logger.Trace($"Decoded tared quaternion {quat}");

                var args = new BoardQuaternionEventArgs(streamType, quat);

                StreamReceived?.Invoke(this, args);
            }
        }

        /// <summary>
        /// A NaN reading is replaced with 0 before it is logged and raised.
        /// </summary>
        private void DecodeFloat(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= 4)
            {
                var val = BitConverter.ToSingle(data, 0);
                if (float.IsNaN(val))
                {
                    val = 0;
                }

                logger.Trace($"Decoded float {streamType}: {val}");

                var args = new BoardFloatValueEventArgs(streamType, val);
                StreamReceived?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Reads three consecutive floats at offsets 0, 4 and 8; a payload under 12 bytes is
        /// ignored.
        /// </summary>
        private void DecodeVector(BoardStreamType streamType, byte dataSize, byte[] data)
        {
            if (dataSize >= 12)
            {
                var vec = new Vector3f(BitConverter.ToSingle(data, 0), BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8));

                logger.Trace($"Decoded vector {streamType}: {vec}");

                var args = new BoardFloatVectorEventArgs(streamType, vec);
                StreamReceived?.Invoke(this, args);
            }
        }

        #endregion
        #region MonitorConnection

        /// <summary>
        /// The handler is removed before it is added, so repeated connection handling on reconnects
        /// never attaches it twice.
        /// </summary>
        private async Task SubscribeToStreamNotifications()
        {
            var subscribedDataChar = boardService.GetKnownCharacteristic(BoardCharacteristicUuids.SubscribedData);
            await subscribedDataChar.EnableNotificationsAsync(false);
            subscribedDataChar.ValueChanged -= SubscriptionCharacteristic_ValueChanged;
            subscribedDataChar.ValueChanged += SubscriptionCharacteristic_ValueChanged;

            logger.Info($"Subscribed to stream notifications {subscribedDataChar.Uuid}");
        }

        /// <summary>
        /// If the characteristic cannot be found, nothing is disabled and the handler stays
        /// attached.
        /// </summary>
        private async Task UnsubscribeFromStreamNotifications()
        {
            var subscribedDataChar = boardService.GetKnownCharacteristic(BoardCharacteristicUuids.SubscribedData);

            if (subscribedDataChar != null)
            {
                await subscribedDataChar.DisableNotificationsAsync();
                subscribedDataChar.ValueChanged -= SubscriptionCharacteristic_ValueChanged;

                logger.Info($"Unsubscribed from stream notifications {subscribedDataChar.Uuid}");
            }
        }

        /// <summary>
        /// Runs from StartAsync and from every connection status change. When the device is not
        /// connected it only marks Status as Connecting and raises the change. When it is
        /// connected, the steps go in order: discover services if none are known yet, require both
        /// services, discover their characteristics, require the property-change characteristic,
        /// build the stream and then subscribe. A missing service or characteristic throws
        /// BoardException.
        /// </summary>
        private async Task HandlePeripheralConnectionAsync()
        {
            if (device.ConnectionStatus == ConnectionStatus.Connected)
            {
                if (device.Services == null)
                {
                    await device.DiscoverServicesAsync();
                }

                boardService = device.GetKnownService(BoardServiceUuids.Board);
                batteryService = device.GetKnownService(BoardServiceUuids.Battery);

                if (boardService == null || batteryService == null)
                {
                    var msg = "Expecting non null instance of board service for " + Id;
                    logger.Error(msg);
                    throw new BoardException(msg);
                }

                await boardService.DiscoverCharacteristicsAsync();
                await batteryService.DiscoverCharacteristicsAsync();

                propertyChangeCharacteristic = boardService.GetKnownCharacteristic(BoardCharacteristicUuids.PropertyChange);

                if (propertyChangeCharacteristic == null)
                {
                    var msg = "Expecting non null characterisitc of property change for " + Id;
                    logger.Error(msg);
                    throw new BoardException(msg);
                }

                readWriteStream = await BoardStream.FromServiceAsync(boardService);
                await SubscribeToStreamNotifications();

                // Indications are only enabled when the characteristic supports them; otherwise
                // connection goes on without property-change events.
                if (propertyChangeCharacteristic.Properties.HasFlag(CharacteristicProperties.Indicate))
                {
                    await propertyChangeCharacteristic.EnableNotificationsAsync(false);
                    propertyChangeCharacteristic.ValueChanged -= PropertyChangeCharacteristic_ValueChanged;
                    propertyChangeCharacteristic.ValueChanged += PropertyChangeCharacteristic_ValueChanged;
                }

                logger.Info($"Started board {Id}");
                logger.Debug($"Write request address {BoardCharacteristicUuids.WriteRequest}");
                logger.Debug($"Read response address {BoardCharacteristicUuids.ReadResponse}");
                logger.Debug($"Subscribed data address {BoardCharacteristicUuids.SubscribedData}");

                // The firmware version is read before Status becomes Connected, so consumers that
                // react to Connected already see a real version for trigger coding and
                // availability checks.
                await firmwareVersion.ReadAsync();
                Status = PeripheralStatus.Connected;
                NotifyPropertyChanged(nameof(Status));
            }
            else
            {
                Status = PeripheralStatus.Connecting;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        #endregion
        #region Readers

        /// <summary>
        /// Returns the first byte of the battery level characteristic after a fresh read; an empty
        /// value would make the index fail.
        /// </summary>
        private async Task<int> BatteryLevelReadAsync()
        {
            var batteryLevelChar = batteryService.GetKnownCharacteristic(BoardCharacteristicUuids.BatteryLevel);
            await batteryLevelChar.ReadValueAsync();
            return batteryLevelChar.Value[0];
        }

        #endregion

        /// <summary>
        /// Byte 0 carries change flags: bit 0 for emulation state, bit 1 for battery level and bit
        /// 2 for temperature. An empty payload is logged and ignored. An all-zero payload is
        /// treated as the echo of a clear and ignored, which stops clearing from looping.
        /// </summary>
        private async void PropertyChangeCharacteristic_ValueChanged(object sender, CharacteristicValueChangedEventArgs args)
        {
            var propertyChangeData                 = args.Value;

            if (propertyChangeData.Length < 1)
            {
                logger.Error($"Received suspicious property change data");
                return;
            }

            if (propertyChangeData.AllSatisfy(x => x == 0))
            {
                logger.Debug("Received zero notifications, most probably due to clearing");
                return;
            }

            // Changes are cleared on the board before listeners are told. If the clear fails, the
            // handler returns and raises no notification for this payload.
            try
            {
                await ClearPropertiesChangesAsync();
            }
            catch
            {
                logger.Debug("Unable to clear changed properties");
                return;
            }

            var isMappingModeChanged = propertyChangeData[0].ExtractBit(0);
            var isStateOfChargeChanged       = propertyChangeData[0].ExtractBit(1);
            var isTemperatureChanged         = propertyChangeData[0].ExtractBit(2);

            // These notifications pass wasRead as false, unlike the register callbacks, which use
            // the one-argument overload that passes true.
            if (isMappingModeChanged != 0)
            {
                NotifyPropertyChanged(nameof(EmulationState), false);
            }
            if (isStateOfChargeChanged != 0)
            {
                NotifyPropertyChanged(nameof(BatteryLevel), false);
            }
            if (isTemperatureChanged != 0)
            {
                NotifyPropertyChanged(nameof(Temperature), false);
            }
        }

        /// <summary>
        /// Packet layout: byte 0 holds the stream type in the bits given by ExtractBits(0, 5), byte
        /// 1 is the declared payload size, and the payload starts at byte 2. For example, an
        /// 18-byte packet that declares 16 bytes yields a 16-byte payload. Packets shorter than 3
        /// bytes, or with fewer bytes than declared, are dropped.
        /// </summary>
        private void SubscriptionCharacteristic_ValueChanged(object sender, CharacteristicValueChangedEventArgs args)
        {
            var data = args.Value;

            if (data.Length < 3)
            {
                return;
            }

            var streamType = (BoardStreamType)(data[0].ExtractBits(0, 5));
            var dataSize   = data[1];

            if (data.Length - 2 < dataSize)
            {
                return;
            }

            // All bytes after the header are passed on, even if there are more than declared; the
            // decoders check only the declared size.
            var streamData = data.SubArray(2, data.Length - 2);

            // Stream types not listed here are ignored without logging.
            switch (streamType)
            {
                case BoardStreamType.TaredQuaternion:
                    DecodeQuaternion(streamType, dataSize, streamData);
                    break;

                case BoardStreamType.ScrollSpeed:
                case BoardStreamType.Pressure:
                case BoardStreamType.TaredAltitude:
                    DecodeFloat(streamType, dataSize, streamData);
                    break;

                case BoardStreamType.Velocity:
                case BoardStreamType.CalibratedMagnetism:
                case BoardStreamType.LinearAcceleration:
                case BoardStreamType.GyroRate:
                case BoardStreamType.AccelerationSums:
                    DecodeVector(streamType, dataSize, streamData);
                    break;

                case BoardStreamType.SensorsState:
                    // The declared size must be at least the sensor count before
                    // SensorsStreamCoder decodes the payload.
                    if (dataSize >= BoardDescriptor.SensorsCount)
                    {

                        var coder = new SensorsStreamCoder();
                        var sensors = coder.Decode(streamData);

                        logger.Trace($"Decoded sensors state for {Id}");

                        var sensorsArgs = new BoardFloatSequenceEventArgs(streamType, sensors);
                        StreamReceived?.Invoke(this, sensorsArgs);
                    }
                    break;
            }
        }

        /// <summary>
        /// Exceptions from connection handling, such as BoardException for missing services, are
        /// caught and logged at trace level because this async void handler has no caller to
        /// observe them.
        /// </summary>
        private async void Device_ConnectionStatusChanged(IDevice sender, ConnectionStatusChangedEventArgs e)
        {
            try
            {
                await HandlePeripheralConnectionAsync();
            }
            catch (System.Exception ex)
            {
                logger.Trace("Unable to connect to Peripheral " + ex.Message);
            }
        }

        /// <summary>
        /// Used by the registers and for Status changes; it marks the change as coming from a read.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(propertyName, true));
        }

        private void NotifyPropertyChanged(string propertyName, bool wasRead)
        {
            PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(propertyName, wasRead));
        }
    }
}
