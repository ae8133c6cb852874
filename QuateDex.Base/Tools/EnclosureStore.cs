/*
 * Internal IEnclosureProvider with a settable name and enclosure list, used by EnclosureFactory.
 * Its equality is by value: the same name and the same enclosures in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Core;

namespace QuateDex.Base.Tools
{
    // I can not name it Store, because off conflict with store()
    class EnclosureStore : IEnclosureProvider, IEquatable<IEnclosureProvider>
    {
        public string Name { get; set; }
        public IEnumerable<Enclosure> Enclosures { get; set; }

        public bool Equals(IEnclosureProvider other)
        {
            // SequenceEqual enumerates both lists, so for a lazily built list such as the keyboard
            // keys the query runs again on each comparison.
            return other != null && Name == other.Name && Enclosures.SequenceEqual(other.Enclosures);
        }

        // http://stackoverflow.com/questions/7788077/what-is-the-proper-way-to-implement-type-safe-operator-equals-for-nullable/7793682#7793682
        public sealed override bool Equals(Object obj)
        {
            // Accepts any object that implements IEnclosureProvider and defers to the typed Equals
            // above.
            var other = obj as IEnclosureProvider;
            if (ReferenceEquals(other, null))
                return false;
            return this.Equals(other);
        }

        // http://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode
        public override int GetHashCode()
        {
            // Adds the name's hash to the enclosure sequence's hash, covering the same two parts
            // that Equals compares.
            return Name.GetHashCode() + Enclosures.GetSequenceHashCode();
        }
    }
}
