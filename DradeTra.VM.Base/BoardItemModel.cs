/*
 * Presents one board as a bindable view model. It builds fixed paragraph models for base info,
 * setup, maintenance and pairing, fills their details from the board, and raises PropertyChanged
 * for its own computed properties. Board and suite change events are posted through the
 * SynchronizationContext captured at construction. Each event then goes to the Update*IfNeeded
 * methods, which rewrite only the affected paragraphs. The selected Peripheral drives the
 * upload-firmware and pairing buttons, and when it is empty it is filled from the first nearby
 * peripheral. The setup paragraph commands do no work themselves; they raise CommandExecuted with
 * a BoardItemCommand for a listener to handle.
 */
using DradeTra.VM.Core;
using DradeTra.Model.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using DradeTra.Model.Core;
using QuateDex.Base;
using QuateDex.Base.Board;
using QuateDex.Base.Tools;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Peripheral.Wired;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// ImageSource is a type parameter, not a concrete image class; every image comes from the
    /// IImageFetcher and has whatever type that fetcher produces.
    /// </summary>
    public class BoardItemModel<ImageSource> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised only by the setup paragraphs' commands, so handling of the chosen
        /// BoardItemCommand is left to a listener outside this model.
        /// </summary>
        public event BoardItemCommandExecutedEventHandler CommandExecuted;

        readonly BoardItem board;
        /// <summary>
        /// Holds a flag per firmware version; a version never passed to SetFirmwareNotified reads
        /// as not notified in IsFirmwareNotified.
        /// </summary>
        readonly Dictionary<FirmwareVersion, bool> firmwareNotifications = new Dictionary<FirmwareVersion, bool>();

        readonly IImageFetcher<ImageSource> imageFetcher;
        /// <summary>
        /// Captured in the constructor. Every board and suite handler calls Post on it, so the
        /// model must be created on a thread that has a SynchronizationContext.
        /// </summary>
        readonly SynchronizationContext syncContext;

        /// <summary>
        /// Last displayed heading in degrees. -1 lies outside the 0–360 bounds used in
        /// UpdateHeadingIfNeeded, so a first value inside that range differs by at least 1 and is
        /// always written.
        /// </summary>
        double heading = -1;
        /// <summary>
        /// Receives each magnetism vector; the heading is computed from the filter's Value, not
        /// from the raw sample.
        /// </summary>
        readonly VectorSmoothingFilter headingFilter = new VectorSmoothingFilter(0.97);

        /// <summary>
        /// The last status seen by Board_PropertyChanged, kept only to compare the old status with
        /// the new one; the status getters read Board.Status directly.
        /// </summary>
        BoardItemStatus status = new BoardItemStatus.Empty();

        IPeripheralBase peripheral;

        public BoardItem Board => board;

        /// <summary>
        /// Computed on every read, so bindings only refresh when Board_PropertyChanged raises the
        /// matching name, as it does for StatusIcon on a change of status type.
        /// </summary>
        public ImageSource Icon => GetIcon();
        public ImageSource StatusIcon => GetStatusIcon();
        public string Title => board.Title;

        public double Progress => GetProgress();

        public bool IsPairing => GetIsPairing();
        public string PeripheralTitle => GetPeripheralTitle();

        /// <summary>
        /// Read straight from the suite; Suite_PropertyChanged relays the suite's change
        /// notification for this property and HasNearbyPeripherals.
        /// </summary>
        public IReadOnlyList<IPeripheralBase> NearbyPeripherals
        {
            get => Board.Suite.NearbyPeripherals;
        }

        public bool HasNearbyPeripherals
        {
            get => Board.Suite.HasNearbyPeripherals;
        }

        public ImageSource ScanIcon
        {
            get => imageFetcher.GetImage(ImageName.IconBluetooth);
        }

        public ICommand ScanCommand
        {
            get;
            private set;
        }

        public BoardUploadModel<ImageSource> Upload
        {
            get;
            private set;
        }

        public IReadOnlyList<ItemPropertyModel> EmulationModes
        {
            get;
            private set;
        }

        /// <summary>
        /// The peripheral selected in this view. It is separate from Board.Peripheral, which is the
        /// peripheral the board is actually linked to.
        /// </summary>
        public IPeripheralBase Peripheral
        {
            get => peripheral;
            set
            {
                if (value == peripheral)
                {
                    return;
                }

                // Clearing to null is refused while the current peripheral is still in
                // NearbyPeripherals; null is only accepted once the current peripheral is no
                // longer in that list.
                if (value == null && NearbyPeripherals.Contains(peripheral) == true)
                {
                    return;
                }

                peripheral = value;

                // Both buttons depend on the selected peripheral's type and pairing state, so they
                // are refreshed before listeners hear of the change.
                UpdateUploadFirmwareIfNeeded();
                UpdateLinkedPeripheralIfNeeded();

                NotifyPropertyChanged("Peripheral");
                NotifyPropertyChanged("PeripheralTitle");
            }
        }

        #region Advanced Settings

        public ParagraphModel<ImageSource> Pairing
        {
            get;
            private set;
        }

        public bool IsFirmwareNotified(FirmwareVersion version)
        {
            return firmwareNotifications.ContainsKey(version) && firmwareNotifications[version];
        }

        public void SetFirmwareNotified(bool notified, FirmwareVersion version)
        {
            firmwareNotifications[version] = notified;
        }
        #endregion

        #region Base Info
        public ParagraphModel<ImageSource> Battery
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> Serial
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> FirmwareVersion
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> Temperature
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> Orientation
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> Heading
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource>[] BaseInfo
        {
            // Builds a new array on every read, in a fixed display order; its elements are the
            // same paragraph instances created in the constructor.
            get => new ParagraphModel<ImageSource>[] { Battery, Serial, FirmwareVersion, Temperature, Orientation, Heading };
        }
        #endregion

        #region Setup

        public ParagraphModel<ImageSource> MouseSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> JoystickSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> FingersSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> InputAxisSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> AccelerationSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> BarometerSetup
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource>[] Setup
        {
            // Same pattern as BaseInfo: a new array per read holding the six setup paragraphs in
            // display order.
            get => new ParagraphModel<ImageSource>[] { MouseSetup, JoystickSetup, FingersSetup, InputAxisSetup, AccelerationSetup, BarometerSetup };
        }
        #endregion

        #region Maintenance

        public ParagraphModel<ImageSource> UploadFirmware
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> ExtraSettings
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource> DistressMode
        {
            get;
            private set;
        }

        public ParagraphModel<ImageSource>[] Maintenance
        {
            get => new ParagraphModel<ImageSource>[] { UploadFirmware, ExtraSettings, DistressMode };
        }

        #endregion

        public void StartScan()
        {
            Board.Suite.StartScan();
        }

        /// <summary>
        /// Every paragraph is created before the Update* calls that write into it, and the event
        /// subscriptions come last, so no handler runs against a null paragraph.
        /// </summary>
        public BoardItemModel(BoardItem board, IImageFetcher<ImageSource> imageFetcher)
        {
            // Shared tint for the paragraphs that set IconColor here; the other paragraphs keep
            // their default color.
            var iconColor = new Rgba(55, 55, 55, 255);
            this.board = board;
            this.imageFetcher = imageFetcher;

            this.syncContext = SynchronizationContext.Current;

            EmulationModes = EmulationModesProperties.GetEmulationModesProperties(board);

            ScanCommand = new RelayCommand((obj) => StartScan());
            Upload = new BoardUploadModel<ImageSource>(board, imageFetcher);

            Battery = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Battery charge" };
            Serial = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Serial number", IconName = ImageName.IconSerial };
            FirmwareVersion = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Fw. version", IconName = ImageName.IconFirmware };
            Temperature = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Temperature", IconName = ImageName.IconTemperature };
            Orientation = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Orientation", IconColor = iconColor, IconName = ImageName.IconOrientation };
            Heading = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Mag. heading", IconName = ImageName.IconCompass };


            // Setup commands only raise CommandExecuted with their BoardItemCommand; their
            // IsEnabled is set later by UpdateStatusDependentParametersIfNeeded.
            MouseSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Mouse", IconColor = iconColor, IconName = ImageName.IconMouse, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.MouseSetup)) };
            JoystickSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Joystick", IconColor = iconColor, IconName = ImageName.IconJoystick, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.JoystickSetup)) };
            FingersSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Fingers", IconColor = iconColor, IconName = ImageName.IconFinger, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.FingersSetup)) };
            // GetBaseVisible returns true, so the input-axis, acceleration and barometer rows are
            // created visible.
            InputAxisSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Input Axis", IconColor = iconColor, IsVisible = GetBaseVisible(), IconName = ImageName.IconInputAxis, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.InputAxisSetup)) };
            AccelerationSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Acceleration", IconColor = iconColor, IsVisible = GetBaseVisible(), IconName = ImageName.IconAcceleration, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.AccelerationSetup)) };
            BarometerSetup = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Barometer", IconColor = iconColor, IsVisible = GetBaseVisible(), IconName = ImageName.IconBarometer, Command = new RelayCommand((x) => NotifyCommandExecuted(BoardItemCommand.BarometerSetup)) };

            UploadFirmware = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Upload Firmware", IconColor = iconColor, IconName = ImageName.IconFirmwareUpload };
            ExtraSettings = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Advanced Settings", IconColor = iconColor, IconName = ImageName.IconSettings };
            DistressMode = new ParagraphModel<ImageSource>(imageFetcher) { Title = "Distress Mode", IconName = ImageName.IconDistress };
            // Pairing gets its title, icon, color and command only from
            // UpdateLinkedPeripheralIfNeeded, called a few lines below.
            Pairing = new ParagraphModel<ImageSource>(imageFetcher);

            UpdateStatusDependentParametersIfNeeded();
            UpdateOrientationIfNeeded();
            // Seeds the heading filter and the Heading detail with a zero vector before any
            // magnetism sample arrives.
            UpdateHeadingIfNeeded(Vector3f.Zero);
            UpdateUploadFirmwareIfNeeded();
            UpdateLinkedPeripheralIfNeeded();

            // Events raised on other threads are not handled in place; each handler posts its work
            // back to syncContext.
            Board.PropertyChanged += Board_PropertyChanged;
            Board.Stream += Board_Stream;
            Board.Suite.PropertyChanged += Suite_PropertyChanged;
        }

        double GetProgress()
        {
            // Only a Reading status carries progress; every other status reports 0.
            if (board.Status is BoardItemStatus.Reading status)
            {
                return status.Progress;
            }

            return 0;
        }

        bool GetIsPairing()
        {
            // Pairing is reported for the Reading status only, the same status that yields a
            // non-zero Progress.
            if(board.Status is BoardItemStatus.Reading)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the board's linked peripheral, not the one selected in Peripheral, and returns "Not
        /// assigned" when the board has none.
        /// </summary>
        string GetPeripheralTitle()
        {
            if (Board.Peripheral == null)
            {
                return "Not assigned";
            }

            return Board.Peripheral.Name;
        }

        static bool GetBaseVisible()
        {
            return true;
        }

        bool GetConnectionEnabledFeatureStatus()
        {
            // Only the Working status enables the connection-dependent rows: setup, extra settings
            // and distress mode.
            return board.Status is BoardItemStatus.Working;
        }

        ImageSource GetIcon()
        {
            var iconName = ImageName.IconSensor;

            // The sensor positions, and any position not listed, keep IconSensor; only the two
            // glove positions get their own icon.
            switch (Board.Position)
            {
                case BoardBodyPosition.LeftSensor:
                    {
                        iconName = ImageName.IconSensor;
                        break;
                    }
                case BoardBodyPosition.LeftGlove:
                    {
                        iconName = ImageName.IconLeftGlove;
                        break;
                    }
                case BoardBodyPosition.RightSensor:
                    {
                        iconName = ImageName.IconSensor;
                        break;
                    }
                case BoardBodyPosition.RightGlove:
                    {
                        iconName = ImageName.IconRightGlove;
                        break;
                    }
            }

            var color = new Rgba(204, 204, 204, 255);

            return imageFetcher.GetImage(iconName, color);
        }

        ImageSource GetStatusIcon()
        {
            ImageName? iconName = null;

            // Statuses other than Working, Reading and Disconnected, such as the initial Empty,
            // fall through to default(ImageSource).
            if (Board.Status is BoardItemStatus.Working)
            {
                iconName = ImageName.IconCheckmark;
            }
            else if(Board.Status is BoardItemStatus.Reading)
            {
                iconName = ImageName.IconProgress;
            }
            else if (Board.Status is BoardItemStatus.Disconnected)
            {
                iconName = ImageName.IconAttention;
            }

            if(iconName.HasValue)
            {
                return imageFetcher.GetImage(iconName.Value);
            }

            return default(ImageSource);
        }

        void Board_Stream(object sender, BoardStreamEventArgs e)
        {
            // Only calibrated magnetism samples feed the heading; every other stream type is
            // ignored.
            if (e.StreamType != BoardStreamType.CalibratedMagnetism)
            {
                return;
            }

            var args = e as BoardFloatVectorEventArgs;

            // The vector is copied into a local before posting, so the queued update uses this
            // sample.
            var value = args.Value;
            syncContext.Post((item) => UpdateHeadingIfNeeded(value), null);
        }

        void Board_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The whole switch runs on the captured context, so paragraph details change on that
            // context's thread.
            syncContext.Post((item) =>
            {
                switch (e.PropertyName)
                {
                    case "Status":
                        {
                            // The previous status is kept in oldStatus so the two comparisons
                            // below can use it.
                            var oldStatus = status;
                            status = Board.Status;

                            // A change of status kind, for example from Reading to Working,
                            // refreshes the status-based notifications and re-evaluates every
                            // status-dependent paragraph.
                            if(status.IsEqualType(oldStatus) == false)
                            {
                                NotifyPropertyChanged("StatusIcon");
                                NotifyPropertyChanged("IsPairing");
                                NotifyPropertyChanged("PeripheralTitle");
                                UpdateStatusDependentParametersIfNeeded();
                            }

                            // Compared with !=, so a new Reading status of the same type still
                            // refreshes Progress even though the kind check above did not fire.
                            if (status != oldStatus)
                            {
                                NotifyPropertyChanged("Progress");
                            }


                            break;
                        }
                    case "BatteryLevel":
                        {
                            UpdateBatteryIfNeeded();
                            break;
                        }
                    case "SerialNumber":
                        {
                            UpdateSerialIfNeeded();
                            break;
                        }
                    case "FirmwareVersion":
                        {
                            UpdateFirmwareVersionIfNeeded();
                            break;
                        }
                    case "Temperature":
                        {
                            UpdateTemperatureIfNeeded();
                            break;
                        }
                    // UserInfo carries the plate orientation, so only the Orientation row is
                    // rebuilt.
                    case "UserInfo":
                        {
                            UpdateOrientationIfNeeded();
                            break;
                        }
                    case "MagnetismUsed":
                        {
                            UpdateDistressModeIfNeeded();
                            break;
                        }
                    case "Peripheral":
                        {
                            // Battery and temperature text read "Not conn." when no peripheral is
                            // linked, so both lines and the peripheral's title are refreshed here.
                            UpdateBatteryIfNeeded();
                            UpdateTemperatureIfNeeded();
                            NotifyPropertyChanged("PeripheralTitle");
                            // The board's linked peripheral decides whether Pairing offers link or
                            // unlink for the selected peripheral.
                            UpdateLinkedPeripheralIfNeeded();
                            break;
                        }
                }
            }, null);
        }

        void Suite_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            syncContext.Post((item) =>
            {
                // New scan results refresh the list bindings and may fill an empty selection with
                // the first nearby peripheral.
                if (e.PropertyName == "NearbyPeripherals")
                {
                    NotifyPropertyChanged("NearbyPeripherals");
                    NotifyPropertyChanged("HasNearbyPeripherals");
                    UpdatePeripheralIfNeeded();
                    return;
                }

                // The suite's pairing state changed, so the Pairing button may need to switch
                // state or become disabled.
                if (e.PropertyName == "BoardPeripherals")
                {
                    UpdateLinkedPeripheralIfNeeded();
                }
            }, null);
        }

        void UpdateBatteryIfNeeded()
        {
            var value = Board.BatteryLevel;

            var icon = ImageName.IconBatteryEmpty;

            // The thresholds are strict: for example 85 gives full, 41 gives high, 40 gives low
            // and 10 gives empty.
            if (value > 80) icon = ImageName.IconBatteryFull;
            else if (value > 40) icon = ImageName.IconBatteryHigh;
            else if (value > 10) icon = ImageName.IconBatteryLow;
            else icon = ImageName.IconBatteryEmpty;

            Battery.IconName = icon;

            // The icon follows the level even when no peripheral is linked; only the text falls
            // back to "Not conn.".
            if (Board.Peripheral != null)
            {
                Battery.Detail = $"{value}%";
            }
            else
            {
                Battery.Detail = "Not conn.";
            }
        }

        void UpdateSerialIfNeeded()
        {

            if (Board.SerialNumber == null)
            {
                Serial.Detail = "Not received";
                return;
            }

            Serial.Detail = Board.SerialNumber;
        }

        void UpdateFirmwareVersionIfNeeded()
        {
            if (Board.FirmwareVersion == null)
            {
                FirmwareVersion.Detail = "Not received";
                return;
            }

            FirmwareVersion.Detail = Board.FirmwareVersion;
        }

        void UpdateTemperatureIfNeeded()
        {
            if (Board.Peripheral != null)
            {
                // N1 keeps one decimal, so 23.46 shows as "23.5° C"; the decimal separator follows
                // the current culture.
                Temperature.Detail = $"{Board.Temperature:N1}° C";
            }
            else
            {
                Temperature.Detail = "Not conn.";
            }
        }

        void UpdateOrientationIfNeeded()
        {
            var value = "";

            // Only the two listed orientations produce text; any other orientation leaves the
            // detail empty.
            switch (Board.UserInfo.Orientation)
            {
                case PlateOrientation.RalbeRelCeil:
                    {
                        value = "Horizontal";
                        break;
                    }
                case PlateOrientation.RalbeRelWall:
                    {
                        value = "Vertical";
                        break;
                    }
            }

            Orientation.Detail = value;
        }

        void UpdateHeadingIfNeeded(Vector3f magnetism)
        {
            headingFilter.Update(magnetism);
            var m = headingFilter.Value;

            // The angle of the smoothed vector in the X–Z plane is converted to degrees and passed
            // to Arithmetic.Reduce with bounds 0 and 360. For example, X = 0 and Z = 1 give
            // Atan2(1, 0) = π/2, which is 90.
            var value = Arithmetic.Reduce(Math.Atan2(m.Z, m.X) * 180.0 / Math.PI, 0, 360);

            // Changes of 0.5 degrees or less do not rewrite Detail. With heading 90.2, a value of
            // 90.6 is dropped, while 90.8 is stored and shown as "91°" by N0.
            if (Math.Abs(heading - value) > 0.5)
            {
                heading = value;
                Heading.Detail = $"{heading:N0}°";
            }
        }

        void UpdateExtraSettingsIfNeeded()
        {
            ExtraSettings.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateMouseSetupIfNeeded()
        {
            MouseSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateJoystickSetupIfNeeded()
        {
            JoystickSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateFingerSetupIfNeeded()
        {
            FingersSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateInputAxisSetupIfNeeded()
        {
            InputAxisSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateAccelerationSetupIfNeeded()
        {
            AccelerationSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateBarometerSetupIfNeeded()
        {
            BarometerSetup.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateDistressModeIfNeeded()
        {
            // MagnetismUsed true is shown as distress mode off, in white; false is shown as
            // distress mode on, in the alert color.
            if (Board.MagnetismUsed)
            {
                var alertButtonIconColor = Rgba.White;
                DistressMode.IconColor = alertButtonIconColor;
                DistressMode.Detail = "Off. Click to activate.";
            }
            else
            {
                var alertButtonIconColor = new Rgba(249, 166, 2, 255);
                DistressMode.IconColor = alertButtonIconColor;
                DistressMode.Detail = "On. Click to desactivate.";
            }

            // IsEnabled follows the Working status whichever branch ran above.
            DistressMode.IsEnabled = GetConnectionEnabledFeatureStatus();
        }

        void UpdateUploadFirmwareIfNeeded()
        {
            // Only a peripheral of one of the two wired types enables firmware upload; null or any
            // other type disables it.
            if (peripheral is IWiredBootloader || peripheral is IWiredFirmware)
            {
                UploadFirmware.IsEnabled = true;
                return;
            }

            UploadFirmware.IsEnabled = false;
        }

        void UpdateLinkedPeripheralIfNeeded()
        {
            var linkText = "Connect";
            var unlinkText = "Disconn.";

            var linkButtonIconColor = new Rgba(0, 0, 255, 255);
            var unlinkButtonIconColor = RgbaExtensions.DestructiveColor;
            var disabledColor = RgbaExtensions.NeutralColor;
            // A null selection, or a peripheral that isn't an IBoardPeripheral, falls through to
            // the disabled link state in the else branch.
            var boardPeripheral = peripheral as IBoardPeripheral;


            if (boardPeripheral != null)
            {
                // The selected peripheral is the one this board is linked to, so the button
                // unlinks by pairing null.
                if (Board.Peripheral == boardPeripheral)
                {
                    Pairing.IsEnabled = true;
                    Pairing.Title = unlinkText;
                    Pairing.IconName = ImageName.IconUnlink;
                    Pairing.IconColor = unlinkButtonIconColor;
                    Pairing.Command = new RelayCommand(async (obj) => { await Board.PairPeripheralAsync(null); });

                    return;
                }

                // The suite reports this peripheral as paired, but not to this board (the check
                // above failed), so linking is disabled and no command is set.
                if (Board.Suite.IsBoardPeripheralPaired(boardPeripheral) == true)
                {
                    Pairing.IsEnabled = false;
                    Pairing.Title = linkText;
                    Pairing.IconName = ImageName.IconUnlink;
                    Pairing.IconColor = disabledColor;
                    Pairing.Command = null;

                    return;
                }

                // Free peripheral: the button links it to this board. The command captures
                // boardPeripheral, so it pairs the peripheral that was selected when the command
                // was built.
                Pairing.IsEnabled = true;
                Pairing.Title = linkText;
                Pairing.IconName = ImageName.IconLink;
                Pairing.IconColor = linkButtonIconColor;
                Pairing.Command = new RelayCommand(async (obj) => { await Board.PairPeripheralAsync(boardPeripheral); });
            }
            else
            {
                Pairing.IsEnabled = false;
                Pairing.Title = linkText;
                Pairing.IconName = ImageName.IconLink;
                Pairing.IconColor = disabledColor;
                Pairing.Command = null;
            }
        }

        void UpdatePeripheralIfNeeded()
        {
            // An existing selection is never replaced; only an empty one is filled.
            if (peripheral != null)
            {
                return;
            }

            var items = Board.Suite.NearbyPeripherals;

            if (items.Count == 0)
            {
                return;
            }

            // Assigned through the property setter so that the upload and pairing buttons and the
            // change notifications update too.
            this.Peripheral = items[0];
        }

        /// <summary>
        /// Runs at construction and on each change of status kind. It refreshes the distress,
        /// battery, serial, firmware, temperature, extra-settings and setup rows, but not Pairing,
        /// UploadFirmware, Orientation or Heading.
        /// </summary>
        void UpdateStatusDependentParametersIfNeeded()
        {
            UpdateDistressModeIfNeeded();
            UpdateBatteryIfNeeded();
            UpdateSerialIfNeeded();
            UpdateFirmwareVersionIfNeeded();
            UpdateTemperatureIfNeeded();
            UpdateExtraSettingsIfNeeded();

            UpdateMouseSetupIfNeeded();
            UpdateJoystickSetupIfNeeded();
            UpdateFingerSetupIfNeeded();
            UpdateInputAxisSetupIfNeeded();
            UpdateAccelerationSetupIfNeeded();
            UpdateBarometerSetupIfNeeded();
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Invoked synchronously on the thread that executes the paragraph command.
        /// </summary>
        void NotifyCommandExecuted(BoardItemCommand command)
        {
            CommandExecuted?.Invoke(this, new BoardItemCommandEventArgs(command));
        }
    }
}
