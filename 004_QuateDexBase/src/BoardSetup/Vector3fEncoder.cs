using QuateDex.Base.Core;

namespace QuateDex.Base.BoardSetup
{
    static class Vector3fEncoder
    {
        public static string Encode(Vector3f value)
        {
            // Uses the current culture, so a decimal comma in one culture clashes with other
            // cultures when read back.
            return $"{value.X};{value.Y};{value.Z}";
        }

        public static Vector3f Parse(string value)
        {
            // Strip delimiter characters and split the items on semicolons
            char[] delimiterChars = { ' ', ')', '(', '\r', '\t', '\n' };
            // Spaces, brackets and line breaks are removed, so "(1; 2; 3)" reads as 1, 2, 3.
            string[] items = StringManipulator.Replace(value, delimiterChars, "").Split(';');

            if (items.Length == 3)
            {
                return new Vector3f { X = float.Parse(items[0]), Y = float.Parse(items[1]), Z = float.Parse(items[2]) };
            }

            // Any count other than three items quietly yields the zero vector.
            return Vector3f.Zero;
        }
    }
}
