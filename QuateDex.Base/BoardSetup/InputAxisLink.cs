/*
 * Mutable value type that pairs an input axis's settings (enabled flag, mode and axis vector) with
 * a primary and a secondary key trigger. The Info property reads or writes just the three axis
 * settings as one InputAxisInfo and leaves the triggers alone. Equality covers all five members.
 */
using System;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace QuateDex.Base.BoardSetup
{
    public struct InputAxisLink : IKeyTriggerLink, IEquatable<InputAxisLink>
    {
        public bool IsEnabled;

        public AxisMode Mode;

        public Vector3f RealAxis;

        public KeyTrigger PrimaryTrigger { get; set; }

        public KeyTrigger SecondaryTrigger { get; set; }

        /// <summary>
        /// Default link: disabled, Euler mode, zero axis and empty triggers; InputAxisSetup fills
        /// new setups with copies of it.
        /// </summary>
        public static InputAxisLink Empty = new InputAxisLink
        {
            IsEnabled = false,
            Mode = AxisMode.Euler,
            RealAxis = Vector3f.Zero,
            PrimaryTrigger = KeyTrigger.Empty,
            SecondaryTrigger = KeyTrigger.Empty
        };

        /// <summary>
        /// Passes ref this so the helper writes into this struct itself; calling it on a value read
        /// from a list changes only that copy. Index 0 sets the primary trigger, 1 the secondary,
        /// and anything else throws IndexOutOfRangeException.
        /// </summary>
        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, index);
        }

        public void SetKeyTrigger(KeyTrigger keyTrigger, KeyTriggerRole role)
        {
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, role);
        }

        public override string ToString()
        {
            return $"(IsEnabled = {IsEnabled}, Mode = {Mode}, RealAxis = {RealAxis}, Trigger0 = {PrimaryTrigger}, Trigger1 = {SecondaryTrigger})";
        }

        public InputAxisInfo Info
        {
            get => new InputAxisInfo {IsEnabled = IsEnabled, Mode = Mode, RealAxis = RealAxis};
            set
            {
                IsEnabled = value.IsEnabled;
                Mode = value.Mode;
                RealAxis = value.RealAxis;
            }
        }

        #region IEquatable<T> 

        public bool Equals(InputAxisLink other)
        {
            return IsEnabled == other.IsEnabled && Mode == other.Mode && RealAxis == other.RealAxis &&
                   PrimaryTrigger == other.PrimaryTrigger && SecondaryTrigger == other.SecondaryTrigger;
        }

        public override bool Equals(object obj)
        {
            if (obj is InputAxisLink link)
            {
                return Equals(link);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Convert.ToInt32 turns the flag into 1 or 0 before it is XORed with the other hashes.
            return Convert.ToInt32(IsEnabled) ^ Mode.GetHashCode() ^ RealAxis.GetHashCode() ^ PrimaryTrigger.GetHashCode() ^
                   SecondaryTrigger.GetHashCode();
        }

        #endregion
    }
}
