/*
 * A named source of a sequence of enclosures that can be compared for equality.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.Base.Tools
{
    public interface IEnclosureProvider : IEquatable<IEnclosureProvider>
    {
        string Name { get; }

        IEnumerable<Enclosure> Enclosures { get; }
    }
}
