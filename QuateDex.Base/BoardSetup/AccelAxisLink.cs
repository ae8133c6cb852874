namespace QuateDex.Base.BoardSetup
{
    using System;
    using Board;
    using Core;

    /// <summary>
    /// Accelerometer axis index link to axes, and triggering game actions.
    /// </summary>
    public struct AccelAxisLink : IKeyTriggerLink, IEquatable<AccelAxisLink>
    {
        /// <summary>
        /// Matches the two trigger slots, PrimaryTrigger and SecondaryTrigger, that this link
        /// holds.
        /// </summary>
        public static int MaximumTriggersCount = 2;

        /// <summary>
        /// Set this true to enable this axis to be polled.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// Set to which axis this accelerometer data is mapped.
        /// </summary>
        public Vector3f RealAxis;

        /// <summary>
        /// First command triggered by the accelerometer axis.
        /// </summary>
        public KeyTrigger PrimaryTrigger { get; set; }

        /// <summary>
        /// Second command triggered by the accelerometer axis.
        /// </summary>
        public KeyTrigger SecondaryTrigger { get; set; }

        /// <summary>
        /// Empty sample setup object.
        /// </summary>
        public static AccelAxisLink Empty = new AccelAxisLink
        {
            IsEnabled = false,
            RealAxis = Vector3f.Zero,
            PrimaryTrigger = KeyTrigger.Empty,
            SecondaryTrigger = KeyTrigger.Empty
        };

        /// <inheritdoc/>
        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            // Passes this struct by reference so the helper changes this instance rather than a
            // copy.
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, index);
        }

        /// <inheritdoc/>
        public void SetKeyTrigger(KeyTrigger keyTrigger, KeyTriggerRole role)
        {
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, role);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"(IsEnabled = {this.IsEnabled}, RealAxis = {this.RealAxis}, Trigger0 = {this.PrimaryTrigger}, Trigger1 = {this.SecondaryTrigger})";
        }

        /// <summary>
        /// Access the SOLVOMEX accelerometer axis data.
        /// </summary>
        public AccelAxisInfo Info
        {
            // Info copies only IsEnabled and RealAxis; setting it leaves both triggers as they
            // are.
            get => new AccelAxisInfo()
            {
                IsEnabled = IsEnabled,
                RealAxis = RealAxis
            };

            set
            {
                IsEnabled = value.IsEnabled;
                RealAxis = value.RealAxis;
            }
        }

        /// <summary>
        /// AccelAxisLink equality operator.
        /// </summary>
        /// <param name="other">Right-hand-side axis link.</param>
        /// <returns>True if the right-hand-side link is equal to this.</returns>
        public bool Equals(AccelAxisLink other)
        {
            // Compares all four fields; two links differ when only a trigger differs.
            return this.IsEnabled == other.IsEnabled &&
                this.RealAxis == other.RealAxis &&
                this.PrimaryTrigger == other.PrimaryTrigger &&
                this.SecondaryTrigger == other.SecondaryTrigger;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Boxed values of other types, and null, compare unequal.
            return obj is AccelAxisLink link && Equals(link);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // XOR makes the hash independent of field order, so equal fields always give equal
            // hashes, though different links can collide.
            return Convert.ToInt32(this.IsEnabled) ^ this.RealAxis.GetHashCode() ^ this.PrimaryTrigger.GetHashCode() ^ this.SecondaryTrigger.GetHashCode();
        }
    }
}
