/*
 * Holds one body-worn board's wanted settings and keeps them in step with the peripheral it is
 * paired with. Pairing subscribes to the peripheral's property and stream events and starts the
 * peripheral if needed. Once it connects, every property is read in turn, with progress shown
 * through Status. Values the peripheral reports as read are copied into the local setup
 * properties, and each setter compares local and peripheral values to keep IsSetupChanged current.
 * SendPropertiesAsync writes back only the groups that differ and commits them. Stream requests
 * are counted per type and turned into a timeslot layout written to the device.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuateDex.Base.Board;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;

namespace DradeTra.Model.Entities
{
    /// <summary>
    /// The BoardItem is the container class for all board-specific settings, such as its position on the body, its peripheral and firmware information
    /// </summary>
    public class BoardItem : INotifyPropertyChanged, IBoardSetup
    {
        /// <summary>
        /// Reference to Board bundle, that this boarditem belongs to
        /// </summary>
        public BoardSuite Suite { get; internal set; }

        /// <summary>
        /// Container reference identifier
        /// </summary>
        public string ContainerId = "";

        /// <summary>
        /// Public field set by the constructor; Title and the UserInfo decoding in the peripheral
        /// handler both read it, so changing it changes which defaults and labels apply.
        /// </summary>
        public BoardBodyPosition Position;

        private IBoardUserInfo userInfo;
        public IBoardUserInfo UserInfo
        {
            get => userInfo;
            set
            {
                // Stores a new BoardUserInfo built from the given value rather than the caller's
                // reference. The setter raises no PropertyChanged of its own; the peripheral
                // handler raises it after assigning.
                userInfo = new BoardUserInfo(value);
                DetectIsSetupChanged();
            }
        }

        /// <summary>
        /// Compared directly with the peripheral's EmulationModes value in DetectIsSetupChanged and
        /// written with WriteIfChangedAsync in SendPropertiesAsync.
        /// </summary>
        private EmulationModes emulationModes;
        public EmulationModes EmulationModes
        {
            get => emulationModes;
            set
            {
                emulationModes = value;
                // The comparison runs before the notification, so listeners of EmulationModes
                // already see an up-to-date IsSetupChanged.
                DetectIsSetupChanged();
                NotifyPropertyChanged(nameof(EmulationModes));
            }
        }

        /// <summary>
        /// Starts at ImuConfig.Default until a value is read from the peripheral or set by a
        /// caller.
        /// </summary>
        private ImuConfig imuConfig = ImuConfig.Default;
        public ImuConfig ImuConfig
        {
            get => imuConfig;
            set
            {
                imuConfig = value;
                DetectIsSetupChanged();
            }
        }

        private IMouseSetup mouseSetup = new MouseSetup();
        public IMouseSetup MouseSetup
        {
            get => mouseSetup;
            set
            {
                // Builds a new MouseSetup from the value, like the other setup setters below, so
                // the stored object is not the one passed in. No PropertyChanged is raised here;
                // BoardPeripheralPropertyChanged raises it after assigning.
                mouseSetup = new MouseSetup(value);
                DetectIsSetupChanged();
            }
        }

        private IJoystickSetup joystickSetup = new JoystickSetup();
        public IJoystickSetup JoystickSetup
        {
            get => joystickSetup;
            set
            {
                joystickSetup = new JoystickSetup(value);
                DetectIsSetupChanged();
            }
        }

        private IFingerSetup fingerSetup = new FingerSetup();
        public IFingerSetup FingerSetup
        {
            get => fingerSetup;
            set
            {
                fingerSetup = new FingerSetup(value);
                DetectIsSetupChanged();
            }
        }

        /// <summary>
        /// Backs InputAxisSetup; DetectIsSetupChanged and SendPropertiesAsync compare it with the
        /// peripheral's input axis setup.
        /// </summary>
        private IInputAxisSetup turnSetup = new InputAxisSetup();

        public IInputAxisSetup InputAxisSetup
        {
            get => turnSetup;
            set
            {
                turnSetup = new InputAxisSetup(value);
                DetectIsSetupChanged();
            }
        }

        private IAccelSetup accelerationSetup = new AccelSetup();

        public IAccelSetup AccelSetup
        {
            get => accelerationSetup;
            set
            {
                accelerationSetup = new AccelSetup(value);
                DetectIsSetupChanged();
            }
        }

        private IBarometerSetup barometerSetup = new BarometerSetup();

        public IBarometerSetup BarometerSetup
        {
            get => barometerSetup;
            set
            {
                barometerSetup = new BarometerSetup(value);
                DetectIsSetupChanged();
            }
        }

        /// <summary>
        /// False by default, so a new item expects auto-sleep to be on until the peripheral reports
        /// otherwise.
        /// </summary>
        private bool autoSleepDisabled = false;
        public bool AutoSleepDisabled
        {
            get => autoSleepDisabled;
            set
            {
                autoSleepDisabled = value;
                // Here the notification comes before the comparison, so listeners of this property
                // may see an IsSetupChanged that is not yet updated.
                NotifyPropertyChanged(nameof(AutoSleepDisabled));
                DetectIsSetupChanged();
            }
        }

        /// <summary>
        /// Recomputes IsSetupChanged by comparing every local setting group with the peripheral's
        /// current values. The comparison only runs while Status is Working, and Status is Working
        /// only when a peripheral is set, so the peripheral reference is non-null here. In any
        /// other status the result is false, which clears the flag.
        /// </summary>
        private void DetectIsSetupChanged()
        {
            bool result = false;
            if (Status is BoardItemStatus.Working)
            {
                // These Get calls return the peripheral's last known values; they do not read the
                // device.
                var pairedMouseSetup = peripheral.GetMouseSetup();
                var pairedJoystickSetup = peripheral.GetJoystickSetup();
                var pairedFingerSetup = peripheral.GetFingerSetup();
                var pairedTurnSetup = peripheral.GetInputAxisSetup();
                var pairedAccelerationSetup = peripheral.GetAccelSetup();
                var pairedBarometerSetup = peripheral.GetBarometerSetup();

                var pairedEmulationModes = peripheral.EmulationModes.Value;
                var pairedImuConfig = peripheral.ImuConfig.Value;
                // User info is compared in encoded form, byte by byte, because the peripheral
                // stores the encoded bytes rather than a user info object.
                var isSameUserInfo = userInfoCoder.Encode(userInfo).SequenceEqual(peripheral.UserInfo.Value);
                var isSameAutoSleep = (autoSleepDisabled == peripheral.AutoSleepDisabled.Value);

                result = !mouseSetup.Equals(pairedMouseSetup)
                    || !joystickSetup.Equals(pairedJoystickSetup)
                    || !fingerSetup.Equals(pairedFingerSetup)
                    || !emulationModes.Equals(pairedEmulationModes)
                    || !imuConfig.Equals(pairedImuConfig)
                    || !turnSetup.Equals(pairedTurnSetup)
                    || !accelerationSetup.Equals(pairedAccelerationSetup)
                    || !barometerSetup.Equals(pairedBarometerSetup)
                    || !isSameUserInfo
                    || !isSameAutoSleep
                    ;
            }
            // PropertyChanged for IsSetupChanged is raised only when the flag actually flips, so
            // repeated setter calls with no effect stay silent.
            if (IsSetupChanged != result)
            {
                IsSetupChanged = result;
                NotifyPropertyChanged(nameof(IsSetupChanged));
            }
        }

        public bool IsSetupChanged { get; private set; } = false;

        /// <summary>
        /// Shared by all instances; used for pairing, reading and stream errors.
        /// </summary>
        private static ILogger logger = LogManager.GetCurrentClassLogger();

        public IBoardPeripheral Peripheral
        {
            get => peripheral;
            private set
            {
                peripheral = value;
                NotifyPropertyChanged(nameof(Peripheral));
                // Re-derives Status, so assigning null here turns Status into Empty and assigning
                // a peripheral exposes PairedPeripheralStatus.
                UpdateStatus();
            }
        }

        /// <summary>
        /// Board status in current peripheral
        /// </summary>
        public BoardItemStatus Status { get; private set; } = new BoardItemStatus.Empty();

        /// <summary>
        /// Tracks the connection and read progress of the paired peripheral. Status only exposes it
        /// while a peripheral is set.
        /// </summary>
        private BoardItemStatus pairedPeripheralStatus = BoardItemStatus.Disconnected.Default;
        private BoardItemStatus PairedPeripheralStatus
        {
            get => pairedPeripheralStatus;
            set
            {
                pairedPeripheralStatus = value;
                // Each assignment republishes Status, which is how Reading progress steps reach
                // listeners.
                UpdateStatus();
            }
        }

        /// <summary>
        /// Handles the peripheral's property notifications and expects them to carry
        /// PeripheralPropertyChangedEventArgs. For an unread change, only emulation state, battery
        /// level and temperature are fetched; other unread changes are ignored here. For a read
        /// value, the matching local property is refreshed from the peripheral and then the
        /// original event is passed on. The method is async void, so exceptions from the awaited
        /// reads are not seen by the event raiser.
        /// </summary>
        private async void BoardPeripheralPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var args = e as PeripheralPropertyChangedEventArgs;

            logger.Info("Board peripheral property changed " + args.PropertyName + ", was read " + args.WasRead);

            // WasRead false means the peripheral only reported that a value changed, without
            // having the new value yet.
            if (args.WasRead == false)
            {
                if (sender is IBoardPeripheral boardPeripheral)
                {
                    switch (args.PropertyName)
                    {
                        case BoardProperty.EmulationState:
                            await boardPeripheral.EmulationState.ReadAsync();
                            break;

                        case BoardProperty.BatteryLevel:
                            await boardPeripheral.BatteryLevel.ReadAsync();
                            break;

                        case BoardProperty.Temperature:
                            await boardPeripheral.Temperature.ReadAsync();
                            break;
                    }
                }
            }
            else
            {
                // Assigning through the property setters, not the fields, makes each refresh
                // re-run DetectIsSetupChanged.
                switch (args.PropertyName)
                {
                    case BoardProperty.EmulationState:
                        NotifyPropertyChanged(BoardProperty.EmulationState); // don't save to peripheral
                        break;

                    case BoardProperty.EmulationModes:
                        EmulationModes = peripheral.EmulationModes.Value;
                        break;

                    case BoardProperty.UserInfo:
                        {
                            // Decodes the stored bytes, falling back to a default chosen by
                            // Position when decoding fails; the discarded out value is not used.
                            UserInfo = userInfoCoder.DecodeOrDefault(peripheral.UserInfo.Value, Position, out var _);
                            NotifyPropertyChanged(BoardProperty.UserInfo);
                            break;
                        }

                    case BoardProperty.MouseMotionLink:
                        MouseSetup = peripheral.GetMouseSetup();
                        NotifyPropertyChanged(nameof(MouseSetup));
                        break;

                    case BoardProperty.JoystickMotionLink:
                        JoystickSetup = peripheral.GetJoystickSetup();
                        NotifyPropertyChanged(nameof(JoystickSetup));
                        break;

                    case BoardProperty.SensorDescriptor:
                    case BoardProperty.SensorTrigger:
                        FingerSetup = peripheral.GetFingerSetup();
                        NotifyPropertyChanged(nameof(FingerSetup));
                        break;

                    case BoardProperty.InputAxisInfo:
                    case BoardProperty.TurnTrigger:
                        InputAxisSetup = peripheral.GetInputAxisSetup();
                        NotifyPropertyChanged(nameof(InputAxisSetup));
                        break;

                    case BoardProperty.AccelAxisInfo:
                    case BoardProperty.AccelTrigger:
                        AccelSetup = peripheral.GetAccelSetup();
                        NotifyPropertyChanged(nameof(AccelSetup));
                        break;

                    case BoardProperty.BarometerTrigger:
                        BarometerSetup = peripheral.GetBarometerSetup();
                        NotifyPropertyChanged(nameof(BarometerSetup));
                        break;

                    case nameof(MagnetismUsed):
                        NotifyPropertyChanged(nameof(MagnetismUsed));
                        break;

                    case nameof(ImuConfig):
                        ImuConfig = peripheral.ImuConfig.Value;
                        NotifyPropertyChanged(nameof(ImuConfig));
                        break;

                    // A read Status change is what drives the full read sequence after the
                    // peripheral connects or disconnects.
                    case PeripheralProperty.Status:
                        await HandlePeripheralConnectionAsync();
                        break;

                    case BoardProperty.BatteryLevel:
                        NotifyPropertyChanged(nameof(BatteryLevel));
                        break;

                    case nameof(SerialNumber):
                        NotifyPropertyChanged(nameof(SerialNumber));
                        break;

                    case nameof(FirmwareVersion):
                        NotifyPropertyChanged(nameof(FirmwareVersion));
                        break;

                    case nameof(Temperature):
                        NotifyPropertyChanged(nameof(Temperature));
                        break;

                    // The setter raises its own notification, so no explicit call follows here.
                    case nameof(AutoSleepDisabled):
                        AutoSleepDisabled = peripheral.AutoSleepDisabled.Value;
                        break;
                }

                // Passes the peripheral's event on with this item as sender, after any local
                // notification above, so listeners receive both names.
                PropertyChanged?.Invoke(this, e);
            }
        }

        public event BoardItemDataRequested DataRequested;

        /// <summary>
        /// Builds a display label from Position; positions outside the four listed cases give an
        /// empty string.
        /// </summary>
        public string Title
        {
            get
            {
                string result = "";
                switch (Position)
                {
                    case BoardBodyPosition.LeftSensor: result = "Left RalberelSensor"; break;
                    case BoardBodyPosition.LeftGlove: result = "Left RalberelGlove"; break;
                    case BoardBodyPosition.RightSensor: result = "Right RalberelSensor"; break;
                    case BoardBodyPosition.RightGlove: result = "Right RalberelGlove"; break;
                }

                return result;
            }
        }

        public event BoardStreamEventHandler Stream;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Increments the reference count for this stream type. The device layout is rewritten only
        /// while connected; otherwise the count is applied during the next connection's read
        /// sequence, whose last step calls UpdateStreamTimeslotsAsync.
        /// </summary>
        public async Task RequestStreamAsync(BoardStreamType streamType)
        {
            var timeslots = streamTimeslots.Get(streamType);
            streamTimeslots.Set(timeslots + 1, streamType);
            if (peripheral != null && peripheral.Status == PeripheralStatus.Connected)
            {
                await UpdateStreamTimeslotsAsync(peripheral);
            }
        }

        /// <summary>
        /// Decrements the count, so each call must match an earlier RequestStreamAsync. For
        /// example, two requests and one release leave a count of 1, and the stream keeps its
        /// slots.
        /// </summary>
        public async Task ReleaseStreamAsync(BoardStreamType streamType)
        {
            var timeslots = streamTimeslots.Get(streamType);
            streamTimeslots.Set(timeslots - 1, streamType);
            if (peripheral != null && peripheral.Status == PeripheralStatus.Connected)
            {
                await UpdateStreamTimeslotsAsync(peripheral);
            }

        }

        /// <summary>
        /// True while at least one request for the type has not been released.
        /// </summary>
        public bool HasStream(BoardStreamType streamType) => streamTimeslots.Get(streamType) != 0;

        /// <summary>
        /// Container for stream timeslots relevant to the board
        /// </summary>
        StreamTimeslots streamTimeslots = StreamTimeslots.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardItem"/> class.
        /// </summary>
        /// <param name="position">Board position on body.</param>
        public BoardItem(BoardBodyPosition position)
        {
            // The field is assigned directly, bypassing the setter, so construction neither wraps
            // the value nor runs DetectIsSetupChanged.
            Position = position;
            userInfo = position.PreferredUserInfo();
        }

        /// <summary>
        /// Converts UserInfo to and from the byte form held by the peripheral; used for comparing,
        /// writing and decoding.
        /// </summary>
        private BoardUserInfoCoder userInfoCoder = new BoardUserInfoCoder();

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Updates stream timeslots on the device
        /// </summary>
        private async Task UpdateStreamTimeslotsAsync(IBoardPeripheral boardPeripheral)
        {

            // Each stream type with a positive request count gets a fixed share of MaxTimeslots:
            // three slots each, except CalibratedMagnetism, which takes one. The counts themselves
            // are not sent; only whether they are above zero matters.
            int total = StreamTimeslots.MaxTimeslots;
            StreamTimeslots timeslots = StreamTimeslots.Zero;

            if (streamTimeslots.TaredQuaternion > 0)
            {
                timeslots.TaredQuaternion = 3;
                total -= 3;
            }

            if (streamTimeslots.AbsoluteAltitude > 0)
            {
                timeslots.AbsoluteAltitude = 3;
                total -= 3;
            }

            if (streamTimeslots.LinearAcceleration > 0)
            {
                timeslots.LinearAcceleration = 3;
                total -= 3;
            }

            if (streamTimeslots.SensorsState > 0)
            {
                timeslots.SensorsState = 3;
                total -= 3;
            }

            if (streamTimeslots.RawAcceleration > 0)
            {
                timeslots.RawAcceleration = 3;
                total -= 3;
            }

            if (streamTimeslots.CalibratedMagnetism > 0)
            {
                timeslots.CalibratedMagnetism = 1;
                total -= 1;
            }

            if (streamTimeslots.GyroRate > 0)
            {
                timeslots.GyroRate = 3;
                total -= 3;
            }

            if (streamTimeslots.TaredAltitude > 0)
            {
                timeslots.TaredAltitude = 3;
                total -= 3;
            }

            if (streamTimeslots.Pressure > 0)
            {
                timeslots.Pressure = 3;
                total -= 3;
            }

            // The slots left over are split evenly among the mouse, keyboard and joystick,
            // rounding down. For example, if 10 slots remain, each gets floor(10 / 3) = 3 and one
            // slot is left unused.
            byte controllerTimeslots = (byte)Math.Floor(total / 3.0);
            timeslots.Mouse = controllerTimeslots;
            timeslots.Keyboard = controllerTimeslots;
            timeslots.Joystick = controllerTimeslots;

            // The whole layout is written at once, so a stream whose count has dropped to zero
            // loses its slots on the same write.
            await boardPeripheral.StreamTimeslots.WriteAsync(timeslots);
        }

        /// <summary>
        /// Replaced on every pairing and cancelled on unpairing. The read sequence captures the
        /// token once, so a cancel stops the rest of that sequence.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;

        /// <summary>
        /// Called when the peripheral reports a read Status change, or directly when pairing an
        /// already connected peripheral. When connected, it checks the firmware major version, then
        /// reads the properties one by one while updating the Reading progress, and finishes by
        /// switching to Working. Otherwise it resets the paired status to Disconnected.
        /// </summary>
        private async Task HandlePeripheralConnectionAsync()
        {
            if (peripheral.Status == PeripheralStatus.Connected)
            {
                var cancelationToken = cancelationTokenSource.Token;
                double progress = 0;
                PairedPeripheralStatus = new BoardItemStatus.Reading(0);

                // Runs one read only if the sequence has not been cancelled, then publishes
                // progress and advances it. The progress shown is the value from before this read:
                // the first step shows 0 and the seventeenth shows 16/18, about 0.89.
                async Task tryRead(Func<Task> operation)
                {
                    if (cancelationToken.IsCancellationRequested == false)
                    {
                        await operation();
                        PairedPeripheralStatus = new BoardItemStatus.Reading(progress);
                        progress += 1.0 / 18.0;
                    }
                }

                try
                {
                    var firmwareVersion = peripheral.FirmwareVersion;
                    if (firmwareVersion.Major >= BoardDescriptor.MinimumFirmwareVersion)
                    {
                        await tryRead(() => peripheral.BatteryLevel.ReadAsync());
                        await tryRead(() => peripheral.Temperature.ReadAsync());
                        await tryRead(() => peripheral.SerialNumber.ReadAsync());
                        await tryRead(() => peripheral.StreamTimeslots.ReadAsync());
                        await tryRead(() => peripheral.EmulationModes.ReadAsync());
                        await tryRead(() => peripheral.ReadMouseSetupAsync());
                        await tryRead(() => peripheral.ReadJoystickSetupAsync());
                        await tryRead(() => peripheral.ReadFingerSetupAsync());
                        await tryRead(() => peripheral.ReadInputAxisSetupAsync());
                        await tryRead(() => peripheral.ReadAccelSetupAsync());
                        await tryRead(() => peripheral.ReadBarometerSetupAsync());
                        await tryRead(() => peripheral.EmulationState.ReadAsync());
                        await tryRead(() => peripheral.MagnetismUsed.ReadAsync());
                        await tryRead(() => peripheral.UserInfo.ReadAsync());
                        await tryRead(() => peripheral.ImuConfig.ReadAsync());
                        await tryRead(() => peripheral.AutoSleepDisabled.ReadAsync());
                        // Rewrites the device timeslot layout from the local stream counts after
                        // the device's own layout has been read.
                        await tryRead(() => UpdateStreamTimeslotsAsync(peripheral));

                        // A cancelled sequence ends without setting Working, so it does not
                        // overwrite the status chosen by the newer pairing or unpairing.
                        if (cancelationToken.IsCancellationRequested == false)
                        {
                            PairedPeripheralStatus = new BoardItemStatus.Working();
                            // Only now is Status Working, so this is the first call that actually
                            // compares local and peripheral settings.
                            DetectIsSetupChanged();
                            return;
                        }
                    }
                    else
                    {
                        // When cancelled, an old firmware is not reported, and the status is left
                        // as it was.
                        if (!cancelationToken.IsCancellationRequested)
                        {
                            var minimalFirmwareVersion = BoardDescriptor.MinimumFirmwareVersion.ToString();
                            throw new FirmwareException("Minimum supported version of firmware is " + minimalFirmwareVersion);
                        }
                    }
                }
                catch (FirmwareException fex)
                {
                    logger.Error(fex.Message);
                    // The firmware message becomes part of the Disconnected status so it can be
                    // shown to the user.
                    PairedPeripheralStatus = new BoardItemStatus.Disconnected(fex.Message);
                }
                catch (AggregateException axe)
                {
                    var error = "Unable to read board properties";
                    logger.Error(error);
                    // Each inner exception is logged separately, while the status carries only the
                    // generic message.
                    foreach (var ex in axe.InnerExceptions)
                    {
                        logger.Error(" * Exception: " + ex.TraceMessage());
                    }
                    PairedPeripheralStatus = new BoardItemStatus.Disconnected(error);
                }
                catch (Exception ex)
                {
                    var error = "Unable to read board properties";
                    logger.Error(error);
                    logger.Error(" * Exception: " + ex.TraceMessage());
                    PairedPeripheralStatus = new BoardItemStatus.Disconnected(error);
                }
            }
            else
            {
                // Any state other than Connected, including Connecting, is shown as the default
                // Disconnected.
                PairedPeripheralStatus = BoardItemStatus.Disconnected.Default;
            }
        }

        private IBoardPeripheral peripheral;

        /// <summary>
        /// Does nothing when the same peripheral is passed again. Otherwise it stops and releases
        /// the current peripheral, takes the new one away from any other board of the suite, and
        /// then attaches it. Passing null just unpairs.
        /// </summary>
        public async Task PairPeripheralAsync(IBoardPeripheral aPeripheral)
        {
            if (this.peripheral == aPeripheral)
            {
                return;
            }

            // Prepare boards for pairing
            await UnpairPeripheralAsyncIfNeeded(true);

            // Fresh all paired boards
            if (aPeripheral != null)
            {
                // Other boards release this peripheral without stopping it, so the connection
                // stays up for this item to use. The async lambdas are not awaited by ForEach, so
                // these releases may still be running when this item attaches.
                Suite.PairedBoardsOfPeripheral(aPeripheral).ForEach(async x => await x.UnpairPeripheralAsyncIfNeeded(false));
            }

            // Assigning Peripheral before attaching updates Status right away.
            Peripheral = aPeripheral;
            await PairPeripheralAsyncIfNeeded();
        }

        /// <summary>
        /// Detaches the handlers before stopping, so events raised while stopping no longer reach
        /// this item. Cancelling the token ends any read sequence still running. Errors from
        /// cancelling or stopping are logged and swallowed so that unpairing always completes.
        /// </summary>
        private async Task UnpairPeripheralAsyncIfNeeded(bool needStop)
        {
            if (peripheral != null)
            {
                peripheral.PropertyChanged -= BoardPeripheralPropertyChanged;
                peripheral.StreamReceived -= Peripheral_BoardStream;

                if (needStop && (peripheral.Status != PeripheralStatus.Disconnected))
                {
                    try
                    {
                        cancelationTokenSource.Cancel();
                        await peripheral.StopAsync();
                    }
                    catch
                    {
                        logger.Error("Unable to stop Peripheral");
                    }
                }

                // Setting Peripheral to null also turns Status into Empty.
                Peripheral = null;
            }
        }

        /// <summary>
        /// Each pairing gets a fresh token source, so a cancelled earlier pairing does not stop the
        /// new read sequence. Handlers are attached before StartAsync so that the resulting status
        /// change is caught. Any status other than Disconnected or Connecting is read right away.
        /// </summary>
        private async Task PairPeripheralAsyncIfNeeded()
        {
            if (peripheral != null)
            {
                cancelationTokenSource = new CancellationTokenSource();
                peripheral.PropertyChanged += BoardPeripheralPropertyChanged;
                peripheral.StreamReceived += Peripheral_BoardStream;
                // A stopped peripheral is started here; the connection result arrives later
                // through the read Status notification, which leads to
                // HandlePeripheralConnectionAsync.
                if (peripheral.Status == PeripheralStatus.Disconnected)
                {
                    PairedPeripheralStatus = BoardItemStatus.Disconnected.Default;
                    try
                    {
                        await peripheral.StartAsync();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Unable to start boardPeripheral");
                        logger.Error(" * Exception: " + ex.TraceMessage());
                    }

                }
                else if (peripheral.Status == PeripheralStatus.Connecting)
                {
                    // No start call is made here; the read sequence waits for the Connected status
                    // notification.
                    PairedPeripheralStatus = BoardItemStatus.Disconnected.Default;
                }
                else
                {
                    await HandlePeripheralConnectionAsync();
                }
            }
        }

        /// <summary>
        /// Passes stream data on with this item, not the peripheral, as sender.
        /// </summary>
        private void Peripheral_BoardStream(object sender, BoardStreamEventArgs e)
        {
            Stream?.Invoke(this, e);
        }

        /// <summary>
        /// Writes each setup group only when it differs from the peripheral's last known value,
        /// then commits all changes and recomputes IsSetupChanged. A peripheral must be paired,
        /// since the peripheral reference is used without a null check.
        /// </summary>
        public async Task SendPropertiesAsync()
        {
            if (!mouseSetup.Equals(peripheral.GetMouseSetup()))
            {
                await peripheral.WriteMouseSetupAsync(mouseSetup);
            }

            if (!joystickSetup.Equals(peripheral.GetJoystickSetup()))
            {
                await peripheral.WriteJoystickSetupAsync(joystickSetup);
            }

            if (!fingerSetup.Equals(peripheral.GetFingerSetup()))
            {
                await peripheral.WriteFingerSetupAsync(fingerSetup);
            }

            if (!turnSetup.Equals(peripheral.GetInputAxisSetup()))
            {
                await peripheral.WriteInputAxisSetupAsync(turnSetup);
            }

            if (!accelerationSetup.Equals(peripheral.GetAccelSetup()))
            {
                await peripheral.WriteAccelSetupAsync(accelerationSetup);
            }

            if (!barometerSetup.Equals(peripheral.GetBarometerSetup()))
            {
                await peripheral.WriteBarometerSetupAsync(barometerSetup);
            }

            await peripheral.EmulationModes.WriteIfChangedAsync(EmulationModes);

            // A changed IMU configuration is followed by an IMU filter reset, so the filter
            // restarts under the new settings.
            if (!imuConfig.Equals(peripheral.ImuConfig.Value))
            {
                await peripheral.ImuConfig.WriteAsync(imuConfig);
                await peripheral.ResetImuFilterAsync();
            }

            // User info is sent in encoded form, matching the byte comparison in
            // DetectIsSetupChanged.
            await peripheral.UserInfo.WriteIfChangedAsync(userInfoCoder.Encode(userInfo));

            await peripheral.AutoSleepDisabled.WriteIfChangedAsync(autoSleepDisabled);

            // Committing comes after all writes, so one commit covers every group changed above.
            await peripheral.CommitChangesAsync();

            DetectIsSetupChanged();
        }

        /// <summary>
        /// This method and the following ones pass straight through to the paired peripheral and
        /// need one to be set.
        /// </summary>
        public async Task TareAsync()
        {
            await peripheral.TareAsync();
        }

        public async Task ResetImuFilterAsync()
        {
            await peripheral.ResetImuFilterAsync();
        }

        public async Task CalibrateGyroAsync()
        {
            await peripheral.CalibrateGyroAsync();
        }

        public async Task CommitChangesAsync()
        {
            await peripheral.CommitChangesAsync();
        }

        public Task WriteMagnetismUsedAsync(bool value)
        {
            return peripheral.MagnetismUsed.WriteAsync(value);
        }

        /// <summary>
        /// These read the peripheral's cached values and give fallbacks when no peripheral is set:
        /// 0 for the battery level and temperature, null for the strings, and true for
        /// MagnetismUsed.
        /// </summary>
        public int BatteryLevel => Peripheral?.BatteryLevel.Value ?? 0;
        public string FirmwareVersion => Peripheral?.FirmwareVersion.ToString();
        public string SerialNumber => Peripheral?.SerialNumber.Value;
        public float Temperature => Peripheral?.Temperature.Value ?? 0;
        public bool MagnetismUsed => peripheral?.MagnetismUsed.Value ?? true;

        /// <summary>
        /// Raises DataRequested with this item as argument; it is internal, so only code in the
        /// same assembly can trigger it.
        /// </summary>
        internal void RequestData() => DataRequested?.Invoke(this);

        #region private methods

        /// <summary>
        /// Status follows PairedPeripheralStatus only while a peripheral is set and is Empty
        /// otherwise; both the Peripheral and PairedPeripheralStatus setters call this to keep the
        /// two in step.
        /// </summary>
        private void UpdateStatus()
        {
            if (peripheral != null)
            {
                Status = PairedPeripheralStatus;
            }
            else
            {
                Status = new BoardItemStatus.Empty();
            }
            NotifyPropertyChanged(nameof(Status));
        }

        #endregion
    }
}
