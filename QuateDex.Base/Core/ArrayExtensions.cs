using System;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Helpers that build and slice arrays.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// A new array of count items, item i made by factory(i).
        /// </summary>
        public static T[] Filled<T>(int count, Func<int, T> factory)
        {
            var result = new T[count];
            for (var i = 0; i < count; i++)
            {
                result[i] = factory(i);
            }
            return result;
        }

        /// <summary>
        /// Replaces target with a new array holding target's items followed by items.
        /// </summary>
        public static void AppendArray<T>(ref T[] target, T[] items)
        {
            var result = new T[target.Length + items.Length];
            Array.Copy(target, result, target.Length);
            Array.Copy(items, 0, result, target.Length, items.Length);
            target = result;
        }

        /// <summary>
        /// A copy of length items of array from index start.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int start, int length)
        {
            var result = new T[length];
            Array.Copy(array, start, result, 0, length);
            return result;
        }

        /// <summary>
        /// The bytes without the trailing zero padding.
        /// </summary>
        public static byte[] TrimBytes(this byte[] bytes)
        {
            var length = bytes.Length;
            while (length > 0 && bytes[length - 1] == 0)
            {
                length--;
            }
            return bytes.SubArray(0, length);
        }

        /// <summary>
        /// Reinterprets count items of source from offset (all of it by default) as items of
        /// another type, in machine byte order; e.g. 12 bytes give 6 shorts.
        /// </summary>
        public static TTo[] ConvertBuffers<TFrom, TTo>(this TFrom[] source, int offset = 0, int count = -1)
            where TFrom : unmanaged
            where TTo : unmanaged
        {
            var items = new ReadOnlySpan<TFrom>(source, offset, count < 0 ? source.Length - offset : count);
            return MemoryMarshal.Cast<TFrom, TTo>(items).ToArray();
        }
    }
}
