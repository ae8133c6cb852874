using System;

namespace DradeTra.VM.Base
{
    /// <summary>
    /// A colour with red, green, blue and alpha channels of one byte each.
    /// </summary>
    public struct Rgba
    {
        public static readonly Rgba Black = new Rgba(0, 0, 0, 255);

        public static readonly Rgba White = new Rgba(255, 255, 255, 255);

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public Rgba(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Channels given in 0..1 are scaled to 0..255 and rounded.
        /// </summary>
        public Rgba(double r, double g, double b, double a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Round(value * 255);
        }
    }
}
