namespace QuateDex.Base.BoardSetup
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Board;

    /// <summary>
    /// Barometer setup.
    /// </summary>
    public class BarometerSetup : IBarometerSetup, IEquatable<IBarometerSetup>
    {
        /// <summary>
        /// Triggers fired by the barometer.
        /// </summary>
        public IReadOnlyList<KeyTrigger> Triggers { get; set; }

        /// <summary>
        /// Create a new empty BarometerSetup.
        /// </summary>
        public BarometerSetup()
        {
            // A fresh setup always holds six empty trigger slots, so code indexing the list finds
            // every slot filled.
            this.Triggers = new []
            {
                KeyTrigger.Empty,
                KeyTrigger.Empty,
                KeyTrigger.Empty,
                KeyTrigger.Empty,
                KeyTrigger.Empty,
                KeyTrigger.Empty,
            };
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="other">The BarometerSetup to clone.</param>
        public BarometerSetup(IBarometerSetup other)
        {
            // Copies the triggers into a new list, so later changes to the source list do not
            // affect this setup.
            this.Triggers = other.Triggers.ToList();
        }

        /// <summary>
        /// Compare the right hand IBarometerSetup with this one.
        /// </summary>
        /// <param name="rhs">The right hand IBarometerSetup to compare with.</param>
        /// <returns>True if both hold the same triggers.</returns>
        public bool Equals(IBarometerSetup rhs)
        {
            // Compares triggers by position; the same triggers in another order are unequal, and a
            // null argument gives false.
            return rhs != null && this.Triggers.SequenceEqual(rhs.Triggers);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // XOR combines the hashes regardless of order and gives 0 for an empty list; equal
            // setups always get equal hashes.
            return this.Triggers.Select(x => x.GetHashCode())
                .Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Writes each trigger's ToString output separated by ", ".
            return string.Join(", ", this.Triggers);
        }
    }
}
