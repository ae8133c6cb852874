using System.Linq;

namespace QuateDex.Base.BoardSetup
{
    static class ArrayEncoder
    {
        /// <summary>
        /// Joins items with ";", giving for example {1,2,3} as "1;2;3"; an empty array gives "".
        /// </summary>
        public static string Encode<T>(this T[] data)
        {
            string str = "";
            var i = 0;
            foreach (var s in data)
            {
                if(i != 0)
                {
                    str += ";";
                }

                str += s.ToString();
                i++;
            }

            return str;
        }

        public static short[] ParseShort(string value)
        {
            // Parsing uses the current culture, and an empty or malformed item throws; the empty
            // string that an empty array encodes to gives an empty array.
            if (value.Length == 0)
                return new short[0];
            return value.Split(';').Select(x => short.Parse(x)).ToArray();
        }
    }
}
