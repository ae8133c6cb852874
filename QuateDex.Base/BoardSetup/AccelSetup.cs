namespace QuateDex.Base.BoardSetup
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Board;

    /// <summary>
    /// Sample axes links.
    /// </summary>
    public class AccelSetup : IAccelSetup, IEquatable<IAccelSetup>
    {
        /// <summary>
        /// Links of the accelerometer axes to triggers.
        /// </summary>
        public IReadOnlyList<AccelAxisLink> TriggerLinks { get; set; }

        /// <summary>
        /// Create a new empty AccelSetup.
        /// </summary>
        public AccelSetup()
        {
            // One disabled, empty link for each accelerometer axis of the board, so a fresh setup
            // has a full-length list.
            this.TriggerLinks = Enumerable.Repeat(AccelAxisLink.Empty, BoardDescriptor.AccelAxisCount).ToArray();
        }

        /// <summary>
        /// Clone constructor.
        /// </summary>
        /// <param name="other">The AccelSetup to clone.</param>
        public AccelSetup(IAccelSetup other)
        {
            // Copies into a new array, so later changes to the other setup's list do not show up
            // here; the link structs are copied by value.
            this.TriggerLinks = other.TriggerLinks.ToArray();
        }

        /// <summary>
        /// Compare the right hand IAccelSetup with this one.
        /// </summary>
        /// <param name="rhs">The right hand IAccelSetup to compare with.</param>
        /// <returns>True if both hold the same trigger links.</returns>
        public bool Equals(IAccelSetup rhs)
        {
            // Order matters: the same links in a different order are unequal. A null argument
            // gives false.
            return rhs != null && this.TriggerLinks.SequenceEqual(rhs.TriggerLinks);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // XOR over every link gives 0 for an empty list, and the result ignores order, so
            // equal setups always share a hash.
            return this.TriggerLinks.Select(x => x.GetHashCode())
                .Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Writes each link's ToString output separated by ", ".
            return string.Join(", ", this.TriggerLinks);
        }
    }
}
