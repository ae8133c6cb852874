/*
 * Lookup helpers over enclosure lists. The provider extensions forward to the sequence extensions,
 * which scan linearly for an entry whose Value equals the requested code.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuateDex.Base.Tools
{
    public static class EnclosureProviderExtensions
    {
        public static Enclosure GetEnclosure(this IEnclosureProvider provider, short value, Enclosure defaultEnclosure = default(Enclosure))
        {
            return provider.Enclosures.GetEnclosure(value, defaultEnclosure);
        }

        public static bool ContainsKey(this IEnclosureProvider provider, short value)
        {
            return provider.Enclosures.ContainsKey(value);
        }
    }

    public static class EnclosureSequenceExtensions
    {
        public static Enclosure GetEnclosure(
            this IEnumerable<Enclosure> enclosures, short value, Enclosure defaultEnclosure = default(Enclosure))
        {
            // Returns the first match, so with duplicate codes later entries are never reached.
            // With no match the supplied default is returned, whose code is 0 and name null unless
            // the caller passes one.
            foreach (var item in enclosures)
            {
                if (item.Value == value)
                    return item;
            }


            return defaultEnclosure;
        }

        public static bool ContainsKey(this IEnumerable<Enclosure> enclosures, short value)
        {
            return enclosures.Any(x => x.Value == value);
        }

    }
}
