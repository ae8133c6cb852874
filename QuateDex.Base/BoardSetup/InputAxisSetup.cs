/*
 * Holds one InputAxisLink per turn axis and compares setups by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public class InputAxisSetup : IInputAxisSetup, IEquatable<IInputAxisSetup>
    {
        public IReadOnlyList<InputAxisLink> TriggerLinks { get; set; }

        public InputAxisSetup()
        {
            // Starts with BoardDescriptor.TurnAxisCount copies of InputAxisLink.Empty; because it
            // is a struct, each element is its own copy.
            TriggerLinks = Enumerable.Repeat(InputAxisLink.Empty, BoardDescriptor.TurnAxisCount).ToArray();
        }

        public InputAxisSetup(IInputAxisSetup other)
        {
            // ToArray gives a separate array, and because InputAxisLink is a struct the links
            // themselves are copied too.
            TriggerLinks = other.TriggerLinks.ToArray();
        }

        #region IEquatable<T> implementation

        public bool Equals(IInputAxisSetup rhs)
        {
            return rhs != null && TriggerLinks.SequenceEqual(rhs.TriggerLinks);
        }

        public override int GetHashCode()
        {
            // XOR ignores element order while Equals does not, so equal setups always hash alike.
            return TriggerLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        #endregion

        public override string ToString()
        {
            return String.Join(", ", TriggerLinks);
        }
    }
}
