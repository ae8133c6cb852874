/*
 * Parse helpers for XML attribute text; the numeric ones use the invariant culture with
 * NumberStyles.Any.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace QuateDex.Base.BoardSetup
{
    static class XAttributeExtensions
    {
        public static byte GetByte(this XAttribute value)
        {
            // NumberStyles.Any accepts surrounding white space, signs, group separators, a decimal
            // point and an exponent, so "1e2" reads as 100; a value outside 0 to 255 throws.
            return Byte.Parse(value.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static byte GetByte(this XAttribute value, byte defaultValue)
        {
            // Text that fails to parse, such as "300" or "", returns defaultValue instead of
            // throwing.
            if (byte.TryParse(value.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out byte result)) return result;
            return defaultValue;
        }

        public static bool GetBool(this XAttribute value)
        {
            // Accepts "True" or "False" in any letter case, with surrounding spaces; "1" throws.
            return Boolean.Parse(value.Value);
        }

        public static int GetInt(this XAttribute value)
        {
            return Int32.Parse(value.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static uint GetUInt32(this XAttribute value)
        {
            return UInt32.Parse(value.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(this XAttribute value)
        {
            return float.Parse(value.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
    }
}
