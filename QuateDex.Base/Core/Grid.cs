/*
 * Builds a width by height grid once, calling factory(x, y) for every cell with y varying fastest,
 * then allows only indexed reads.
 */
using System;
using System.Collections;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Fixed-size two-dimensional grid filled once by a factory of column and row.
    /// </summary>
    public sealed class Grid<T> : IReadOnlyGrid<T>
    {
        private readonly T[,] items;

        public Grid(int width, int height, Func<int, int, T> factory)
        {
            items = new T[width, height];
            for (var x = 0; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    items[x, y] = factory(x, y);
                }
            }
        }

        public T this[int x, int y] => items[x, y];

        public int Width => items.GetLength(0);

        public int Height => items.GetLength(1);

        /// <summary>
        /// A two-dimensional array enumerates with its last index fastest, matching construction
        /// order; value-type items are boxed by this non-generic enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
