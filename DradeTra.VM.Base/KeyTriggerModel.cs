/*
 * View model for editing one KeyTrigger. It exposes the trigger's fields as notifying properties,
 * a row of five target buttons, and removal buttons for the keys currently bound. Clicking a
 * target button or assigning Trigger sets the target, then UpdateTrigger reselects the matching
 * button, resets the active enclosure provider to the first one for that target and re-raises
 * notifications for every dependent property. Each edit that changes the trigger ends in
 * NotifyTriggerChanged, so listeners learn about it through both PropertyChanged for Trigger and
 * TriggerChanged.
 */
namespace DradeTra.VM.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;
    using DradeTra.Model.Core;
    using QuateDex.Base.Board;
    using QuateDex.Base.Core;
    using QuateDex.Base.Tools;

    public class KeyTriggerModel<ImageSourceType> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with EventArgs.Empty right after PropertyChanged for Trigger, by every path that
        /// changes the trigger.
        /// </summary>
        public event KeyTriggerChangedEventHandler<ImageSourceType> TriggerChanged;

        /// <summary>
        /// Five buttons in a fixed order that the index constants below rely on; the fifth is
        /// created disabled, and OnButtonClick has no case for it.
        /// </summary>
        public IReadOnlyList<ButtonModel> TargetsButtons { get; }

        /// <summary>
        /// Goes through GetIconName, so it throws InvalidEnumArgumentException if the trigger's
        /// target is not one of the four handled values.
        /// </summary>
        public ImageSourceType TargetIcon => imageFetcher.GetImage(GetIconName(Trigger.Target), Rgba.Black);

        public ImageSourceType KeyIcon => imageFetcher.GetImage(ImageName.IconKey, Rgba.Black);

        public ImageSourceType InsertIcon => imageFetcher.GetImage(ImageName.IconPlus, RgbaExtensions.BrandColor);

        public bool IsEnabled
        {
            get => trigger.IsEnabled;
            set
            {
                // Returning early on an unchanged value keeps TriggerChanged from firing when a
                // binding writes back the same value.
                if (trigger.IsEnabled == value) return;
                trigger.IsEnabled = value;
                NotifyTriggerChanged();
            }
        }

        public float MinValue
        {
            get => trigger.MinValue;
            set
            {
                // The approximate comparison treats tiny float differences as no change, so no
                // notifications are raised for them.
                if (Arithmetic.IsApproximatelyEqual(trigger.MinValue, value)) return;
                trigger.MinValue = value;
                NotifyPropertyChanged(nameof(MinValue));
                NotifyTriggerChanged();

                // Keeps MinValue <= MaxValue by pulling MaxValue up. Example: with Min 10 and Max
                // 20, setting Min to 30 sets Max to 30; Max's setter then finds Min > Max false,
                // so the two setters do not recurse further.
                if (MaxValue < MinValue)
                {
                    MaxValue = MinValue;
                }
            }
        }

        public float MaxValue
        {
            get => trigger.MaxValue;
            set
            {
                if (Arithmetic.IsApproximatelyEqual(trigger.MaxValue, value)) return;
                trigger.MaxValue = value;
                NotifyPropertyChanged(nameof(MaxValue));
                NotifyTriggerChanged();

                // Mirror of the MinValue rule. Example: with Min 10, setting Max to 5 lowers Min
                // to 5; Min's setter then sees 5 < 5 as false and stops.
                if (MinValue > MaxValue)
                {
                    MinValue = MaxValue;
                }
            }
        }

        /// <summary>
        /// Builds a new array on every read; the first element is the provider that the constructor
        /// and UpdateTrigger make active, so for Joystick that is GamepadButtons. Any other target
        /// throws.
        /// </summary>
        public IReadOnlyCollection<IEnclosureProvider> TargetEnclosuresSources
        {
            get
            {

                switch (trigger.Target)
                {
                    case KeyTarget.Mouse:
                        return new[] { EnclosureFactory.MouseButtons };

                    case KeyTarget.Keyboard:
                        return new[] { EnclosureFactory.KeyboardButtons };

                    case KeyTarget.Joystick:
                        return new[] { EnclosureFactory.GamepadButtons, EnclosureFactory.JoystickButtons };

                    case KeyTarget.Control:
                        return new[] { EnclosureFactory.BoardFunctions };

                    default:
                        throw new InvalidEnumArgumentException();
                }
            }
        }

        public IEnclosureProvider TargetEnclosuresSource => targetEnclosuresSource;

        public IEnumerable<ButtonModel> TargetEnclosureButtons
        {
            // One removal button per bound key that the active provider knows; keys it does not
            // contain yield null. Each button's Action removes the captured enclosure from the
            // trigger.
            get => trigger.Keys.SelectNonNull(key =>
            {
                if (TargetEnclosuresSource.ContainsKey(key))
                {
                    var enclosure = TargetEnclosuresSource.GetEnclosure(key);
                    return new ButtonModel(imageFetcher)
                    {
                        IconName = ImageName.IconCross,
                        Title = enclosure.Name,
                        Action = button => RemoveKey(enclosure),
                    };
                }

                return null;
            });
        }

        /// <summary>
        /// Replaces the trigger reference outright. UpdateTrigger runs before NotifyTriggerChanged,
        /// so the button selection and active provider already match the new target when listeners
        /// are told.
        /// </summary>
        public KeyTrigger Trigger
        {
            get => trigger;
            set
            {
                trigger = value;
                UpdateTrigger();
                NotifyTriggerChanged();
            }
        }

        /// <summary>
        /// EnablingDetails, the Is...Enabled flags and the value limits live only in this model,
        /// not in the trigger; their setters notify on every write without an equality check.
        /// </summary>
        public string EnablingDetails
        {
            get => enablingDetails;
            set
            {
                enablingDetails = value;
                NotifyPropertyChanged(nameof(EnablingDetails));
            }
        }

        public bool IsMinValueEnabled
        {
            get => isMinValueEnabled;
            set
            {
                isMinValueEnabled = value;
                NotifyPropertyChanged(nameof(IsMinValueEnabled));
            }
        }

        public bool IsMaxValueEnabled
        {
            get => isMaxValueEnabled;
            set
            {
                isMaxValueEnabled = value;
                NotifyPropertyChanged(nameof(IsMaxValueEnabled));
            }
        }

        public float MinValueLimit
        {
            get => minValueLimit;
            set
            {
                minValueLimit = value;
                NotifyPropertyChanged(nameof(MinValueLimit));
            }
        }

        public float MaxValueLimit
        {
            get => maxValueLimit;
            set
            {
                maxValueLimit = value;
                NotifyPropertyChanged(nameof(MaxValueLimit));
            }
        }

        public bool IsFireLimitEnabled
        {
            get => isFireLimitEnabled;
            set
            {
                isFireLimitEnabled = value;
                NotifyPropertyChanged(nameof(IsFireLimitEnabled));
            }
        }

        public float FireLimit
        {
            get => trigger.Limit;
            set
            {
                // The value is rounded to the nearest integer (ties to even) and cast to byte.
                // Example: 2.5 becomes 2, 3.5 becomes 4, and 3.4 becomes 3, which then compares
                // against the stored byte.
                var roundedValue = (byte)Math.Round(value);
                if (trigger.Limit == roundedValue) return;
                trigger.Limit = roundedValue;
                NotifyPropertyChanged(nameof(FireLimit));
                NotifyTriggerChanged();
            }
        }

        public double RepeatDelay
        {
            get => trigger.RepeatDelay;
            set
            {
                // Same approximate-equality guard as MinValue, applied to the double delay.
                if (Arithmetic.IsApproximatelyEqual(trigger.RepeatDelay, value)) return;
                trigger.RepeatDelay = value;
                NotifyPropertyChanged(nameof(RepeatDelay));
                NotifyTriggerChanged();
            }
        }

        /// <summary>
        /// Positions in TargetsButtons that follow the order in which the constructor adds the
        /// buttons; reordering that list requires changing these values too.
        /// </summary>
        private const int JoystickIndex = 0;
        private const int MouseIndex = 1;
        private const int KeyboardIndex = 2;
        private const int ControlIndex = 3;
        private const int VirtualityIndex = 4;

        private readonly IImageFetcher<ImageSourceType> imageFetcher;
        /// <summary>
        /// Until Trigger is assigned, the model reads and edits KeyTrigger.Empty.
        /// </summary>
        private KeyTrigger trigger = KeyTrigger.Empty;
        private float minValueLimit;
        /// <summary>
        /// The default limits give a 0 to 100 range.
        /// </summary>
        private float maxValueLimit = 100f;
        private string enablingDetails = "Use this option to enable or disable key trigger at all.";
        private bool isMinValueEnabled = true;
        private bool isMaxValueEnabled = true;
        private bool isFireLimitEnabled = true;
        private IEnclosureProvider targetEnclosuresSource;

        public KeyTriggerModel(IImageFetcher<ImageSourceType> imageFetcher)
        {
            this.imageFetcher = imageFetcher;

            // The joystick button starts selected regardless of the initial trigger's target,
            // until UpdateTrigger first runs.
            TargetsButtons = new List<ButtonModel>
            {
                new ButtonModel(imageFetcher)
                {
                    IconName = GetIconName(KeyTarget.Joystick),
                    IsSelected = true,
                    Action = OnButtonClick,
                },
                new ButtonModel(imageFetcher)
                {
                    IconName = GetIconName(KeyTarget.Mouse),
                    Action = OnButtonClick,
                },
                new ButtonModel(imageFetcher)
                {
                    IconName = GetIconName(KeyTarget.Keyboard),
                    Action = OnButtonClick,
                },
                new ButtonModel(imageFetcher)
                {
                    IconName = GetIconName(KeyTarget.Control),
                    Action = OnButtonClick,
                },
                new ButtonModel(imageFetcher)
                {
                    IconName = ImageName.IconHeadset,
                    Action = OnButtonClick,
                    IsEnabled = false,
                },
            };

            // This reads the target of the initial KeyTrigger.Empty, so construction throws if
            // that target is not one of the four handled values.
            targetEnclosuresSource = TargetEnclosuresSources.First();
        }

        private void OnButtonClick(ButtonModel button)
        {
            // The clicked button's position picks the target. The disabled fifth button and any
            // unknown button leave the target unchanged, but still refresh the selection and raise
            // notifications.
            switch (TargetsButtons.IndexOf(button))
            {
                case JoystickIndex:
                    trigger.Target = KeyTarget.Joystick;
                    break;
                case MouseIndex:
                    trigger.Target = KeyTarget.Mouse;
                    break;
                case KeyboardIndex:
                    trigger.Target = KeyTarget.Keyboard;
                    break;
                case ControlIndex:
                    trigger.Target = KeyTarget.Control;
                    break;
            }

            UpdateTrigger();
            NotifyTriggerChanged();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Announces a change of the trigger's contents without replacing the reference, first to
        /// PropertyChanged bindings on Trigger and then to TriggerChanged subscribers.
        /// </summary>
        private void NotifyTriggerChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Trigger)));
            TriggerChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateTrigger()
        {
            // If the target matches none of the cases, button stays null and the ForEach below
            // deselects all buttons.
            ButtonModel button = null;
            switch (trigger.Target)
            {
                case KeyTarget.Joystick:
                    button = TargetsButtons[JoystickIndex];
                    break;

                case KeyTarget.Mouse:
                    button = TargetsButtons[MouseIndex];
                    break;

                case KeyTarget.Keyboard:
                    button = TargetsButtons[KeyboardIndex];
                    break;

                case KeyTarget.Control:
                    button = TargetsButtons[ControlIndex];
                    break;
            }

            TargetsButtons.ForEach(x => x.IsSelected = x == button);

            // Switching target always falls back to the first provider of the new list.
            targetEnclosuresSource = TargetEnclosuresSources.First();

            // The whole trigger may have been replaced, so every property derived from it is
            // re-announced.
            NotifyPropertyChanged(nameof(TargetIcon));
            NotifyPropertyChanged(nameof(TargetEnclosuresSources));
            NotifyPropertyChanged(nameof(TargetEnclosuresSource));
            NotifyPropertyChanged(nameof(TargetEnclosureButtons));
            NotifyPropertyChanged(nameof(MinValue));
            NotifyPropertyChanged(nameof(MaxValue));
            NotifyPropertyChanged(nameof(IsEnabled));
            NotifyPropertyChanged(nameof(FireLimit));
            NotifyPropertyChanged(nameof(RepeatDelay));
        }

        private static ImageName GetIconName(KeyTarget target)
        {
            switch (target)
            {
                case KeyTarget.Mouse:
                    return ImageName.IconMouse;

                case KeyTarget.Keyboard:
                    return ImageName.IconKeyboard;

                case KeyTarget.Joystick:
                    return ImageName.IconJoystick;

                case KeyTarget.Control:
                    // The Control target is shown with the glove icon.
                    return ImageName.IconGlove;

                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Binds the enclosure's value to the first free key slot, where 0 marks a slot as free. It
        /// ignores values the active provider lacks and values already bound. Example: with Keys
        /// [5, 0, 0, ...], adding 7 stores it at index 1.
        /// </summary>
        public void AddKey(Enclosure enclosure)
        {
            if (!TargetEnclosuresSource.ContainsKey(enclosure.Value) || trigger.Keys.Contains(enclosure.Value)) return;
            var firstFreeIndex = trigger.Keys.FindIndex(x => x == 0);
            const int maxKeysNumber = KeyTrigger.KeysCount;
            // If there is no free slot, or the free slot lies past KeysCount, the call returns
            // without any notification.
            if (firstFreeIndex < 0 || firstFreeIndex >= maxKeysNumber) return;
            trigger.Keys[firstFreeIndex] = enclosure.Value;
            NotifyTriggerChanged();
            NotifyPropertyChanged(nameof(TargetEnclosureButtons));
        }

        public void RemoveKey(Enclosure enclosure)
        {
            // The predicate keeps every key except the removed value; when CompactKeys returns
            // false, no events are raised.
            if (!trigger.CompactKeys(x => x != enclosure.Value)) return;
            NotifyTriggerChanged();
            NotifyPropertyChanged(nameof(TargetEnclosureButtons));
        }

        /// <summary>
        /// A bindable button with an icon, a title and selection-dependent colors. Its Command runs
        /// whatever Action is currently set.
        /// </summary>
        public class ButtonModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public ImageSourceType Icon
            {
                get
                {
                    // Selected buttons draw their icon in white over the brand-color background;
                    // unselected ones use IconColor.
                    var tint = isSelected ? Rgba.White : iconColor;
                    return imageFetcher.GetImage(iconName, tint);
                }
            }

            public ImageName IconName
            {
                get => iconName;
                set
                {
                    if (iconName != value)
                    {
                        iconName = value;
                        NotifyPropertyChanged(nameof(Icon));
                    }
                }
            }

            public Rgba IconColor
            {
                get => iconColor;
                set
                {
                    // Unlike IconName, this setter raises a notification even when the color is
                    // unchanged.
                    iconColor = value;
                    NotifyPropertyChanged(nameof(Icon));
                }
            }

            public string Title
            {
                get => title;
                set
                {
                    if (title != value)
                    {
                        title = value;
                        NotifyPropertyChanged(nameof(Title));
                    }
                }
            }

            public Rgba BackgroundColor
            {
                get
                {
                    if (isSelected)
                    {
                        return RgbaExtensions.BrandColor;
                    }

                    return new Rgba(1d, 1d, 0.8, 1d);
                }
            }

            public ICommand Command { get; }

            public Action<ButtonModel> Action { get; set; }

            public bool IsEnabled
            {
                get => isEnabled;
                set
                {
                    isEnabled = value;
                    NotifyPropertyChanged(nameof(IsEnabled));
                }
            }

            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    // Icon and BackgroundColor both depend on isSelected, so both are re-announced
                    // whenever it changes.
                    if (isSelected == value) return;
                    isSelected = value;
                    NotifyPropertyChanged(nameof(Icon));
                    NotifyPropertyChanged(nameof(BackgroundColor));
                }
            }

            public bool IsVisible
            {
                get => isVisible;
                set
                {
                    isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }

            private readonly IImageFetcher<ImageSourceType> imageFetcher;
            private ImageName iconName;
            private Rgba iconColor = Rgba.Black;
            private string title;
            private bool isSelected;
            private bool isEnabled = true;
            private bool isVisible = true;

            public ButtonModel(IImageFetcher<ImageSourceType> imageFetcher)
            {
                this.imageFetcher = imageFetcher;
                // The lambda reads Action only when the command runs, so Action can be assigned
                // after construction, as the object initializers do; while Action is null, running
                // the command does nothing.
                Command = new RelayCommand(_ => Action?.Invoke(this));
            }

            private void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
