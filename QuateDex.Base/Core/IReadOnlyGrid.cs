/*
 * Read-only two-dimensional access by [x, y] with Width and Height; enumeration uses the
 * non-generic IEnumerable.
 */
using System.Collections;

namespace QuateDex.Base.Core
{
    public interface IReadOnlyGrid<T> : IEnumerable
    {
        T this[int x, int y] { get; }

        int Width { get; }

        int Height { get; }
    }
}
