/*
 * A 12-byte float triple with no references and no padding between fields, so Utils.DecodeStruct
 * and EncodeStruct can copy it directly to and from raw bytes. Every operation returns a new
 * value, and only the public fields change an existing one. Equality compares the components with
 * plain float ==, so a vector holding NaN is not equal to itself.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Three-component float vector, laid out as the board sends it (X, Y, Z).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vector3f : IEquatable<Vector3f>
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3f Zero = new Vector3f(0, 0, 0);

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The squares are summed in float and the square root is taken in double, then narrowed.
        /// For example, (3, 4, 0) gives sqrt(25) = 5.
        /// </summary>
        public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

        public static float Dot(Vector3f a, Vector3f b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public float Dot(Vector3f other)
        {
            return Dot(this, other);
        }

        /// <summary>
        /// Right-handed cross product. For example, (1, 0, 0) crossed with (0, 1, 0) gives (0, 0,
        /// 1).
        /// </summary>
        public Vector3f Cross(Vector3f other)
        {
            return new Vector3f(
                Y * other.Z - Z * other.Y,
                Z * other.X - X * other.Z,
                X * other.Y - Y * other.X);
        }

        /// <summary>
        /// Unit vector of the same direction; a zero vector gives NaN components.
        /// </summary>
        public Vector3f Normalized()
        {
            var length = Length;
            return new Vector3f(X / length, Y / length, Z / length);
        }

        public Vector3f Negated()
        {
            return new Vector3f(-X, -Y, -Z);
        }

        /// <summary>
        /// Projection of the given vector onto the line of this one.
        /// </summary>
        public Vector3f Project(Vector3f vector)
        {
            // Scales this vector by dot(vector, this) / dot(this, this). For example, this = (2,
            // 0, 0) and vector = (3, 4, 0) give 6 / 4 = 1.5, so the result is (3, 0, 0). A zero
            // this gives 0 / 0 and NaN components.
            return this * (Dot(vector, this) / Dot(this, this));
        }

        public static Vector3f operator *(Vector3f v, float factor)
        {
            return new Vector3f(v.X * factor, v.Y * factor, v.Z * factor);
        }

        public static Vector3f operator +(Vector3f a, Vector3f b)
        {
            return new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static bool operator ==(Vector3f a, Vector3f b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector3f a, Vector3f b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Vector3f other)
        {
            // Exact comparison, so two results that differ only by rounding are unequal, and a
            // Normalized zero vector (NaN components) never equals anything.
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3f other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Z);
        }

        public override string ToString()
        {
            // The invariant culture keeps '.' as the decimal point on any locale, e.g. "(1.5, 0,
            // -2)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }
}
