/*
 * Simulates a board peripheral without hardware. Every setting and readout is an in-memory
 * register created with a callback to this instance's NotifyPropertyChanged. Device commands only
 * wait briefly. StartAsync launches a background loop that raises StreamReceived with synthetic
 * sine-wave data. StartAsync and StopAsync switch Status and start or cancel that loop through one
 * shared CancellationTokenSource, which StartStreaming replaces once it has been cancelled, so the
 * mock can be started again after a stop. Each frame of the loop rereads the StreamTimeslots
 * register, so writing it while streaming changes the mix of data sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;

namespace QuateDex.Base.Board.Mock
{
    /// <summary>
    /// Implements IBoardPeripheral with fixed starting values and time-driven fake stream data in
    /// place of a device connection.
    /// </summary>
    public class BoardPeripheralMock : IBoardPeripheral
    {
        /// <summary>
        /// Each register gets a starting value, a name and the NotifyPropertyChanged callback, so
        /// register notifications surface as PropertyChanged events from this instance.
        /// </summary>
        public BoardPeripheralMock(string name = "RensaRen")
        {
            Name = name;
            MagnetismUsed = new PasstroughRegister<bool>(
                false,
                nameof(MagnetismUsed),
                NotifyPropertyChanged);

            AutoGyroBiasUsed = new PasstroughRegister<bool>(
                false,
                nameof(AutoGyroBiasUsed),
                NotifyPropertyChanged);

            AutoGyroBiasTared = new PasstroughRegister<bool>(
                false,
                nameof(AutoGyroBiasTared),
                NotifyPropertyChanged);

            EmulationState = new PasstroughRegister<bool>(
                false,
                nameof(EmulationState),
                NotifyPropertyChanged);

            AutoSleepDisabled = new PasstroughRegister<bool>(
                false,
                nameof(AutoSleepDisabled),
                NotifyPropertyChanged);

            StreamTimeslots = new PasstroughRegister<StreamTimeslots>(
                default(StreamTimeslots),
                nameof(StreamTimeslots),
                NotifyPropertyChanged);

            EmulationModes = new PasstroughRegister<EmulationModes>(
                default(EmulationModes),
                nameof(EmulationModes),
                NotifyPropertyChanged);

            // Unlike the other members, FirmwareVersion is a plain value built once from 191, not
            // a register, so it has no notification callback.
            FirmwareVersion = new FirmwareVersion(191);

            SerialNumber = new PasstroughRegister<string>(
                "ABCD1234",
                nameof(SerialNumber),
                NotifyPropertyChanged);

            UserInfo = new PasstroughRegister<byte[]>(
                new byte[] { },
                nameof(UserInfo),
                NotifyPropertyChanged);

            IndicatorColor = new PasstroughRegister<BoardColor>(
                default(BoardColor),
                nameof(IndicatorColor),
                NotifyPropertyChanged);

            BatteryLevel = new PasstroughRegister<int>(
                20,
                nameof(BatteryLevel),
                NotifyPropertyChanged);

            BatteryVoltage = new PasstroughRegister<float>(
                2.1f,
                nameof(BatteryVoltage),
                NotifyPropertyChanged);

            Temperature = new PasstroughRegister<float>(
                21.0f,
                nameof(Temperature),
                NotifyPropertyChanged);

            ImuConfig = new PasstroughRegister<ImuConfig>(
                default(ImuConfig),
                nameof(ImuConfig),
                NotifyPropertyChanged);

            AccelerometerCalibration = new PasstroughRegister<CalibrationConfig>(
                default(CalibrationConfig),
                nameof(AccelerometerCalibration),
                NotifyPropertyChanged);

            MagnetometerCalibration = new PasstroughRegister<CalibrationConfig>(
                default(CalibrationConfig),
                nameof(MagnetometerCalibration),
                NotifyPropertyChanged);

            GyroCalibration = new PasstroughRegister<CalibrationConfig>(
                default(CalibrationConfig),
                nameof(GyroCalibration),
                NotifyPropertyChanged);

            // Filled makes one independent register per index; the factory ignores the index, so
            // every element starts as MotionLink.Empty and all elements share the name
            // "MouseMotionLink".
            MouseMotionLinks = ArrayExtensions.Filled(
                BoardDescriptor.MouseMotionLinksCount,
                index =>
                        new PasstroughRegister<MotionLink>(
                            MotionLink.Empty,
                            "MouseMotionLink",
                            NotifyPropertyChanged)
                );

            JoystickMotionLinks = ArrayExtensions.Filled(
                BoardDescriptor.JoystickMotionLinksCount,
                index =>
                        new PasstroughRegister<MotionLink>(
                            MotionLink.Empty,
                            "JoystickMotionLink",
                            NotifyPropertyChanged)
                );

            SensorDescriptors = ArrayExtensions.Filled(
                BoardDescriptor.SensorsCount,
                index =>
                        new PasstroughRegister<SensorDescriptor>(
                            default(SensorDescriptor),
                            "SensorDescriptor",
                            NotifyPropertyChanged)
                );

            // A separate register is created for every cell of a SensorsCount by
            // SensorTriggersCount grid; as with the lists, the name passed does not include the
            // cell position.
            SensorTriggers = new Grid<IWritableRegister<KeyTrigger>>(
                BoardDescriptor.SensorsCount,
                BoardDescriptor.SensorTriggersCount, 
                (x, y) =>
                    new PasstroughRegister<KeyTrigger>(
                        KeyTrigger.Empty,
                        "SensorTrigger",
                        NotifyPropertyChanged));

            AccelAxisInfos = ArrayExtensions.Filled(
                BoardDescriptor.AccelAxisCount,
                index =>
                        new PasstroughRegister<AccelAxisInfo>(
                            default(AccelAxisInfo),
                            "AccelAxisInfo",
                            NotifyPropertyChanged)
                );

            AccelTriggers = new Grid<IWritableRegister<KeyTrigger>>(
                BoardDescriptor.AccelAxisCount,
                BoardDescriptor.AccelTriggersCount, 
                (x, y) =>
                    new PasstroughRegister<KeyTrigger>(
                        KeyTrigger.Empty,
                        "AccelTrigger",
                        NotifyPropertyChanged));

            InputAxisInfos = ArrayExtensions.Filled(
                BoardDescriptor.TurnAxisCount,
                index =>
                        new PasstroughRegister<InputAxisInfo>(
                            default(InputAxisInfo),
                            "InputAxisInfo",
                            NotifyPropertyChanged)
                );

            InputAxisTriggers = new Grid<IWritableRegister<KeyTrigger>>(
                BoardDescriptor.TurnAxisCount,
                BoardDescriptor.InputAxisTriggersCount, 
                (x, y) =>
                    new PasstroughRegister<KeyTrigger>(
                        KeyTrigger.Empty,
                        "TurnTrigger",
                        NotifyPropertyChanged));

            BarometerTriggers = ArrayExtensions.Filled(
                BoardDescriptor.BarometerTriggersCount,
                index =>
                        new PasstroughRegister<KeyTrigger>(
                            KeyTrigger.Empty,
                            "BarometerTrigger",
                            NotifyPropertyChanged)
                );
        }

        /// <summary>
        /// Cancels the stream loop if the instance is collected without Dispose.
        /// </summary>
        ~BoardPeripheralMock()
        {
            StopStreaming();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event BoardStreamEventHandler StreamReceived;

        /// <summary>
        /// Each instance gets a fresh GUID string when constructed, so two mocks do not share an
        /// Id.
        /// </summary>
        public string Id { get; private set; } = Guid.NewGuid().ToString();

        public string Name { get; private set; }

        /// <summary>
        /// Holds the enum's default value until StartAsync or StopAsync assigns it.
        /// </summary>
        public PeripheralStatus Status { get; private set; }

        /// <summary>
        /// The command methods only complete after about 128 ms and change no register, status or
        /// stream state.
        /// </summary>
        public Task RebootBoardAsync()
            => Task.Delay(128);

        public Task TareAsync()
            => Task.Delay(128);

        public Task ResetImuFilterAsync()
            => Task.Delay(128);

        public Task CalibrateGyroAsync()
            => Task.Delay(128);

        public Task CalibrateBaroAsync()
            => Task.Delay(128);

        public Task CommitChangesAsync()
            => Task.Delay(128);

        public Task BootToDFUAsync()
           => Task.Delay(128);

        public Task ResetSettingsAsync()
            => Task.Delay(128);


        public Task SetConnectionIntervalAsync(float value)
           => Task.Delay(128);

        /// <summary>
        /// Runs on the thread pool and blocks for 500 ms to imitate connecting. Streaming starts
        /// before Status becomes Connected, so StreamReceived events can arrive before the Status
        /// notification, which is raised with wasRead set to true.
        /// </summary>
        public Task StartAsync()
        {
            return Task.Run(() =>
            {
                Sleep(500);
                StartStreaming();
                Status = PeripheralStatus.Connected;
                PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(nameof(Status), true));
            });
        }

        /// <summary>
        /// The loop checks its token only at the end of a frame, so stream events can still be
        /// raised for up to a frame after this task completes.
        /// </summary>
        public Task StopAsync()
        {
            return Task.Run(() =>
            {
                Sleep(128);
                StopStreaming();
                Status = PeripheralStatus.Disconnected;
                PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(nameof(Status), true));
            });
        }

        /// <summary>
        /// Shared by StartStreaming and StopStreaming; StartStreaming swaps in a new source once
        /// this one has been cancelled.
        /// </summary>
        private CancellationTokenSource StreamCancelationTokenSource = new CancellationTokenSource();

        private static readonly Random random = new Random();

        public void Dispose()
        {
            StopStreaming();
        }

        public FirmwareVersion FirmwareVersion { get; }

        public IWritableRegister<bool> MagnetismUsed { get; }

        public IWritableRegister<bool> AutoGyroBiasUsed { get; }

        public IWritableRegister<bool> AutoGyroBiasTared { get; }

        public IWritableRegister<bool> EmulationState { get; }

        public IWritableRegister<bool> AutoSleepDisabled { get; }

        public IWritableRegister<StreamTimeslots> StreamTimeslots { get; }

        public IWritableRegister<EmulationModes> EmulationModes { get; }

        /// <summary>
        /// Battery and temperature are exposed as readable registers and keep their constructor
        /// values of 20, 2.1f and 21.0f.
        /// </summary>
        public IReadableRegister<int> BatteryLevel { get; }

        public IReadableRegister<float> BatteryVoltage { get; }

        public IReadableRegister<float> Temperature { get; }

        public IWritableRegister<string> SerialNumber { get; }

        public IWritableRegister<byte[]> UserInfo { get; }

        public IWritableRegister<BoardColor> IndicatorColor { get; }

        public IWritableRegister<ImuConfig> ImuConfig { get; }

        public IWritableRegister<CalibrationConfig> AccelerometerCalibration { get; }

        public IWritableRegister<CalibrationConfig> MagnetometerCalibration { get; }

        public IWritableRegister<CalibrationConfig> GyroCalibration { get; }

        public IReadOnlyList<IWritableRegister<MotionLink>> MouseMotionLinks { get; }

        public IReadOnlyList<IWritableRegister<MotionLink>> JoystickMotionLinks { get; }

        public IReadOnlyList<IWritableRegister<SensorDescriptor>> SensorDescriptors { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> SensorTriggers { get; }

        public IReadOnlyList<IWritableRegister<AccelAxisInfo>> AccelAxisInfos { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> AccelTriggers { get; }

        public IReadOnlyList<IWritableRegister<InputAxisInfo>> InputAxisInfos { get; }

        public IReadOnlyGrid<IWritableRegister<KeyTrigger>> InputAxisTriggers { get; }

        public IReadOnlyList<IWritableRegister<KeyTrigger>> BarometerTriggers { get; }

        /// <summary>
        /// Blocks the calling thread by waiting on Task.Delay instead of awaiting, so the Task.Run
        /// and stream threads stay occupied during each pause.
        /// </summary>
        private static void Sleep(int milliseconds)
            => Task.Delay(milliseconds).Wait();

        /// <summary>
        /// Starts a long-running loop that emits data frames until cancelled. Each call starts a
        /// new loop. Calling it twice without StopStreaming in between leaves two loops on the same
        /// token, and both raise events.
        /// </summary>
        private void StartStreaming()
        {
            // Without replacing a cancelled source, the new loop would receive an
            // already-cancelled token and end after its first frame, or never start.
            if (StreamCancelationTokenSource.IsCancellationRequested)
            {
                StreamCancelationTokenSource = new CancellationTokenSource();
            }
            var token = StreamCancelationTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                // fullStreamRate is the number of event slots per frame; each event advances
                // simulated time by 1 / fullStreamRate and sleeps that many seconds. For example,
                // a rate of 100 gives a deltaTime of 0.01 and a 10 ms sleep after each event.
                var fullStreamRate = Board.StreamTimeslots.MaxTimeslots;
                var thetaAltitudePeriod = 16.0;
                var thetaAltitudeMin = 0d;
                var thetaAltitudeDelta = 1.0;
                // Tared quaternion 
                var quaternionMin = new Quaternionf(-1, -1, -1, 0);
                // With Min -1 and Delta 2, each of X, Y and Z follows -1 + 2·sin(t / period) and
                // stays within -3 to 1. W always stays 0 because its Min and Delta are both 0,
                // whatever its period.
                var quaternionDelta = new Quaternionf(2, 2, 2, 0);
                var quaternionPeriod = new Quaternionf(64, 32, 16, 64);
                // Linear acceleration
                var linearAccelerationMin = new Vector3f(-1, -1, -1);
                var linearAccelerationDelta = new Vector3f(2, 2, 2);
                var linearAccelerationPeriod = new Vector3f(64, 32, 16);
                // Sensors
                var sensorsMin = (short)0xFF;
                var sensorsDelta = (short)0xFF;
                // 0xFF is 255, so the raw sensor value is 255 + 255·sin(t / 8), ranging from 0 to
                // 510.
                var sensorsPeriod = 8.0;
                // Simulated time is shared across all stream types and carried over from frame to
                // frame, so each waveform keeps going instead of restarting every frame.
                double timeSeed = 0;
                // Each pass is one frame: the four stream types are sent in a fixed order, each as
                // many times as its slot count in the current configuration.
                for (;;)
                {
                    // The configuration is read once per frame, so changes to the StreamTimeslots
                    // register take effect at the next frame boundary.
                    var streamConfig = StreamTimeslots.Value;
                    int streamRate = 0;
                    int taredQuaternionCount = streamConfig.TaredQuaternion;
                    for (var i = 0; i < taredQuaternionCount; i++)
                    {
                        // At t = 0 every sine is 0, so the quaternion is (-1, -1, -1, 0) before
                        // normalization.
                        var q = new Quaternionf
                        {
                            X = quaternionMin.X + quaternionDelta.X * (float)Math.Sin(timeSeed / quaternionPeriod.X),
                            Y = quaternionMin.Y + quaternionDelta.Y * (float)Math.Sin(timeSeed / quaternionPeriod.Y),
                            Z = quaternionMin.Z + quaternionDelta.Z * (float)Math.Sin(timeSeed / quaternionPeriod.Z),
                            W = quaternionMin.W + quaternionDelta.W * (float)Math.Sin(timeSeed / quaternionPeriod.W),
                        };
                        // The raw components can reach magnitudes up to 3, so the quaternion is
                        // passed through Normalized() before it is sent.
                        var eventArgs = new BoardQuaternionEventArgs(
                            BoardStreamType.TaredQuaternion,
                            q.Normalized());
                        var deltaTime = 1.0 / fullStreamRate;
                        StreamReceived?.Invoke(this, eventArgs);
                        streamRate++;
                        timeSeed += deltaTime;
                        Sleep((int)(1000 * deltaTime));
                    }

                    int linearAccelerationCount = streamConfig.LinearAcceleration;
                    for (var i = 0; i < linearAccelerationCount; i++)
                    {
                        var acceleration = new Vector3f
                        {
                            X = linearAccelerationMin.X + linearAccelerationDelta.X * (float)Math.Sin(timeSeed / linearAccelerationPeriod.X),
                            Y = linearAccelerationMin.Y + linearAccelerationDelta.Y * (float)Math.Sin(timeSeed / linearAccelerationPeriod.Y),
                            Z = linearAccelerationMin.Z + linearAccelerationDelta.Z * (float)Math.Sin(timeSeed / linearAccelerationPeriod.Z),
                        };
                        // The linear acceleration is also passed through Normalized(), so
                        // subscribers get the normalized vector from Normalized() rather than the
                        // raw sine values.
                        var eventArgs = new BoardFloatVectorEventArgs(
                            BoardStreamType.LinearAcceleration,
                            acceleration.Normalized());
                        var deltaTime = 1.0 / fullStreamRate;
                        StreamReceived?.Invoke(this, eventArgs);
                        streamRate++;
                        timeSeed += deltaTime;
                        Sleep((int)(1000 * deltaTime));
                    }

                    int sensorsStateCount = streamConfig.SensorsState;
                    for (var i = 0; i < sensorsStateCount; i++)
                    {
                        // At t = 0 this is 255. At t = 8·π/2 ≈ 12.57 it peaks at 510.
                        var sensors = sensorsMin + sensorsDelta * Math.Sin(timeSeed / sensorsPeriod);
                        // Every sensor in the array gets the same value, so the stream never shows
                        // sensors differing from one another.
                        var sensorsState = new float[BoardDescriptor.SensorsCount];
                        for (var s = 0; s < BoardDescriptor.SensorsCount; s++)
                        {
                            // Casting to short drops the fraction before the value is stored as a
                            // float, so for example 300.9 becomes 300.
                            sensorsState[s] = (short)sensors;
                        }

                        var eventArgs = new BoardFloatSequenceEventArgs(BoardStreamType.SensorsState, sensorsState);
                        StreamReceived?.Invoke(this, eventArgs);
                        var deltaTime = 1.0 / fullStreamRate;
                        streamRate++;
                        timeSeed += deltaTime;
                        Sleep((int)(1000 * deltaTime));
                    }

                    int absoluteAltitudeCount = streamConfig.AbsoluteAltitude;
                    for (var i = 0; i < absoluteAltitudeCount; i++)
                    {
                        // With Min 0, Delta 1 and period 16, the altitude swings between -1 and 1
                        // around zero.
                        var source = thetaAltitudeMin + thetaAltitudeDelta * Math.Sin(timeSeed / thetaAltitudePeriod);
                        var eventArgs = new BoardFloatValueEventArgs(
                            BoardStreamType.AbsoluteAltitude,
                            (float)source);
                        var deltaTime = 1.0 / fullStreamRate;
                        StreamReceived?.Invoke(this, eventArgs);
                        streamRate++;
                        timeSeed += deltaTime;
                        Sleep((int)(1000 * deltaTime));
                    }

                    // Pads the frame so that it lasts about one second. For example, with a full
                    // rate of 100 and 40 events sent, the 40 sleeps of 10 ms are followed by
                    // 1000·60/100 = 600 ms. With no slots configured, the frame is a single 1000
                    // ms sleep. If the slots exceed the full rate, no padding is added and the
                    // frame runs longer.
                    if (fullStreamRate > streamRate)
                    {
                        Sleep(1000 * (fullStreamRate - streamRate) / fullStreamRate);
                    }
                    // Cancellation is checked only here, once per frame, and throwing ends the
                    // task as cancelled rather than leaving the infinite loop any other way.
                    if (token.IsCancellationRequested)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                }
            }, StreamCancelationTokenSource.Token);
        }

        /// <summary>
        /// Cancelling is the only signal the loop receives; it stops at its next frame boundary,
        /// not immediately.
        /// </summary>
        private void StopStreaming()
        {
            StreamCancelationTokenSource.Cancel();
        }

        /// <summary>
        /// Raises PropertyChanged with the caller's wasRead flag.
        /// </summary>
        void NotifyPropertyChanged(string propertyName, bool wasRead)
        {
            PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(propertyName, wasRead));
        }

        /// <summary>
        /// This overload always reports wasRead as true.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PeripheralPropertyChangedEventArgs(propertyName, true));
        }
    }
}
