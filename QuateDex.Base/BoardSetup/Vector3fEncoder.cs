using System;
using System.Globalization;
using QuateDex.Base.Core;

namespace QuateDex.Base.BoardSetup
{
    static class Vector3fEncoder
    {
        public static string Encode(Vector3f value)
        {
            // Uses the invariant culture, so a file reads back the same on every machine locale.
            return FormattableString.Invariant($"{value.X};{value.Y};{value.Z}");
        }

        public static Vector3f Parse(string value)
        {
            // Strip delimiter characters and split the items on semicolons
            char[] delimiterChars = { ' ', ')', '(', '\r', '\t', '\n' };
            // Spaces, brackets and line breaks are removed, so "(1; 2; 3)" reads as 1, 2, 3.
            string[] items = StringManipulator.Replace(value, delimiterChars, "").Split(';');

            if (items.Length == 3)
            {
                return new Vector3f { X = float.Parse(items[0], CultureInfo.InvariantCulture), Y = float.Parse(items[1], CultureInfo.InvariantCulture), Z = float.Parse(items[2], CultureInfo.InvariantCulture) };
            }

            // Any count other than three items quietly yields the zero vector.
            return Vector3f.Zero;
        }
    }
}
