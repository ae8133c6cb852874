using System;
using System.Linq;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Board firmware version: a major build number and an optional minor number, ordered by both.
    /// </summary>
    public struct FirmwareVersion : IComparable<FirmwareVersion>, IEquatable<FirmwareVersion>
    {
        public int Major { get; }

        public int Minor { get; }

        public FirmwareVersion(int major, int minor = 0)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Reads the board's version text, such as "191" or "v191.2": the first number is Major,
        /// the next one Minor; text without a number gives version 0.
        /// </summary>
        public FirmwareVersion(string text)
        {
            var numbers = (text ?? "").Split('.')
                .Select(part => new string(part.Where(char.IsDigit).ToArray()))
                .Where(digits => digits.Length > 0)
                .Select(int.Parse)
                .ToArray();

            Major = numbers.Length > 0 ? numbers[0] : 0;
            Minor = numbers.Length > 1 ? numbers[1] : 0;
        }

        public int CompareTo(FirmwareVersion other)
        {
            var result = Major.CompareTo(other.Major);
            return result != 0 ? result : Minor.CompareTo(other.Minor);
        }

        public bool Equals(FirmwareVersion other)
        {
            return Major == other.Major && Minor == other.Minor;
        }

        public override bool Equals(object obj)
        {
            return obj is FirmwareVersion other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Major, Minor);
        }

        public override string ToString()
        {
            return Minor == 0 ? Major.ToString() : $"{Major}.{Minor}";
        }
    }
}
