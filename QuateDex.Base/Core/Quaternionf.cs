using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Core
{
    /// <summary>
    /// Rotation quaternion with vector part X, Y, Z and scalar part W.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Quaternionf
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Quaternionf Identity = new Quaternionf(0, 0, 0, 1);

        public Quaternionf(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);

        /// <summary>
        /// Unit quaternion of the same rotation; a zero quaternion gives NaN components.
        /// </summary>
        public Quaternionf Normalized()
        {
            var length = Length;
            return new Quaternionf(X / length, Y / length, Z / length, W / length);
        }

        public Quaternionf Conjugated()
        {
            return new Quaternionf(-X, -Y, -Z, W);
        }

        /// <summary>
        /// Rotates the vector by this (unit) quaternion: q v q*.
        /// </summary>
        public Vector3f Rotate(Vector3f v)
        {
            var u = new Vector3f(X, Y, Z);
            var t = u.Cross(v) * 2f;
            return v + t * W + u.Cross(t);
        }

        /// <summary>
        /// Euler angles in radians: X about the X axis (roll), Y about the Y axis (pitch) and Z about
        /// the Z axis (yaw), applied in Z, Y, X order.
        /// </summary>
        public Vector3f ToEuler()
        {
            var sinPitch = 2f * (W * Y - Z * X);
            sinPitch = Math.Max(-1f, Math.Min(1f, sinPitch));

            return new Vector3f(
                (float)Math.Atan2(2f * (W * X + Y * Z), 1f - 2f * (X * X + Y * Y)),
                (float)Math.Asin(sinPitch),
                (float)Math.Atan2(2f * (W * Z + X * Y), 1f - 2f * (Y * Y + Z * Z)));
        }

        /// <summary>
        /// Swing-twist decomposition: twist is the rotation about direction, swing the rest, so
        /// that this = swing * twist.
        /// </summary>
        public void Decompose(Vector3f direction, out Quaternionf swing, out Quaternionf twist)
        {
            var projection = direction.Project(new Vector3f(X, Y, Z));
            // The twist's axis is turned along direction, so its angle has the sign of the turn.
            twist = projection.Dot(direction) < 0
                ? new Quaternionf(-projection.X, -projection.Y, -projection.Z, -W)
                : new Quaternionf(projection.X, projection.Y, projection.Z, W);
            // A rotation of 180 degrees about an axis normal to direction has no twist part.
            twist = twist.Length > float.Epsilon ? twist.Normalized() : Identity;
            swing = this * twist.Conjugated();
        }

        /// <summary>
        /// Axis-angle form of this unit quaternion; the angle is in radians within 0..2π.
        /// </summary>
        public void Decompose(out Vector3f axis, out float angle)
        {
            var w = Math.Max(-1f, Math.Min(1f, W));
            angle = 2f * (float)Math.Acos(w);
            var s = (float)Math.Sqrt(1f - w * w);
            axis = s < 1e-6f ? new Vector3f(1, 0, 0) : new Vector3f(X / s, Y / s, Z / s);
        }

        /// <summary>
        /// Hamilton product: the right-hand rotation is applied first.
        /// </summary>
        public static Quaternionf operator *(Quaternionf a, Quaternionf b)
        {
            return new Quaternionf(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
                a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", X, Y, Z, W);
        }
    }
}
