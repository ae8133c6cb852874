/*
 * Converts key code arrays to and from semicolon-separated text, and also declares the MouseMode
 * enum.
 */
using System;
using System.Linq;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public enum MouseMode : byte
    {
        Absolute = 0,
        Relative = 1
    }

    static class KeySetEncoder
    {
        /// <summary>
        /// Joins with semicolons and no trailing one: {1, -2} becomes "1;-2", and an empty array
        /// becomes "".
        /// </summary>
        public static string Encode(short[] value)
        {
            string str = "";
            for (int i = 0; i < value.Length; i++)
            {
                if (i != 0)
                {
                    str += ";";
                }
                str += value[i].ToString();
            }
            return str;
        }

        /// <summary>
        /// Always returns KeyTrigger.KeysCount entries after stripping spaces, parentheses, tabs
        /// and line breaks. Extra items are dropped and missing slots stay 0. Items are read in the
        /// current culture, so an empty string, which splits into one empty item, throws.
        /// </summary>
        public static short[] Parse(string value)
        {
            var result = new short[KeyTrigger.KeysCount];
            char[] delimiterChars = { ' ', ')', '(', '\r', '\t', '\n' };
            string[] items = StringManipulator.Replace(value, delimiterChars, "").Split(';');

            for (int i = 0; i < Math.Min(result.Length, items.Length); i++)
            {
                result[i] = short.Parse(items[i]);
            }
            return result;
        }
    }
}
