/*
 * Holds one byte count per output, packed in declaration order, and checks that their sum fits the
 * board's budget. IsExceedTimeslots adds all sixteen counts: for example, TaredQuaternion 20 plus
 * SensorsState 11 gives 31, which is over the MaxTimeslots of 30. Get and Set reach only the
 * thirteen stream counts through BoardStreamType; the three controller counts Mouse, Keyboard and
 * Joystick are read and written as fields directly.
 */
using System;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Register layout of the board's time slots per second: one count for each controller
    /// (ids 0 to 2) and for each stream, at the index of its BoardStreamType value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StreamTimeslots
    {
        /// <summary>
        /// Time slots the board has in all.
        /// </summary>
        public const int MaxTimeslots = 30;

        /// <summary>
        /// Zero equals default(StreamTimeslots), with every count 0; reading it yields a copy, so
        /// changing that copy leaves Zero untouched.
        /// </summary>
        public static readonly StreamTimeslots Zero = new StreamTimeslots();

        /// <summary>
        /// Sequential packing with Pack 1 makes declaration order the byte order, one byte each, so
        /// moving or inserting a field shifts every later offset.
        /// </summary>
        public byte Mouse;
        public byte Keyboard;
        public byte Joystick;
        public byte TaredQuaternion;
        public byte AbsoluteAltitude;
        public byte LinearAcceleration;
        public byte SensorsState;
        public byte RawAcceleration;
        public byte CalibratedMagnetism;
        public byte GyroRate;
        public byte TaredAltitude;
        public byte Pressure;
        public byte RawMagnetism;
        public byte ScrollSpeed;
        public byte Velocity;
        public byte AccelerationSums;

        /// <summary>
        /// True when the slots together ask for more than MaxTimeslots.
        /// </summary>
        public bool IsExceedTimeslots =>
            Mouse + Keyboard + Joystick + TaredQuaternion + AbsoluteAltitude + LinearAcceleration +
            SensorsState + RawAcceleration + CalibratedMagnetism + GyroRate + TaredAltitude + Pressure +
            RawMagnetism + ScrollSpeed + Velocity + AccelerationSums > MaxTimeslots;

        /// <summary>
        /// Returns the stored byte widened to int; any stream type without a case here throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int Get(BoardStreamType streamType)
        {
            switch (streamType)
            {
                case BoardStreamType.TaredQuaternion: return TaredQuaternion;
                case BoardStreamType.AbsoluteAltitude: return AbsoluteAltitude;
                case BoardStreamType.LinearAcceleration: return LinearAcceleration;
                case BoardStreamType.SensorsState: return SensorsState;
                case BoardStreamType.RawAcceleration: return RawAcceleration;
                case BoardStreamType.CalibratedMagnetism: return CalibratedMagnetism;
                case BoardStreamType.GyroRate: return GyroRate;
                case BoardStreamType.TaredAltitude: return TaredAltitude;
                case BoardStreamType.Pressure: return Pressure;
                case BoardStreamType.RawMagnetism: return RawMagnetism;
                case BoardStreamType.ScrollSpeed: return ScrollSpeed;
                case BoardStreamType.Velocity: return Velocity;
                case BoardStreamType.AccelerationSums: return AccelerationSums;
                default: throw new ArgumentOutOfRangeException(nameof(streamType));
            }
        }

        /// <summary>
        /// Set changes this instance, so call it on a variable; called on a readonly value such as
        /// Zero it would change only a hidden copy.
        /// </summary>
        public void Set(int value, BoardStreamType streamType)
        {
            // In an unchecked context the cast keeps the low eight bits, so 300 becomes 44 and -1
            // becomes 255; the total is not checked against MaxTimeslots, so test
            // IsExceedTimeslots afterwards.
            var count = (byte)value;
            // An unknown stream type throws before any field is written, so the struct stays
            // unchanged.
            switch (streamType)
            {
                case BoardStreamType.TaredQuaternion: TaredQuaternion = count; break;
                case BoardStreamType.AbsoluteAltitude: AbsoluteAltitude = count; break;
                case BoardStreamType.LinearAcceleration: LinearAcceleration = count; break;
                case BoardStreamType.SensorsState: SensorsState = count; break;
                case BoardStreamType.RawAcceleration: RawAcceleration = count; break;
                case BoardStreamType.CalibratedMagnetism: CalibratedMagnetism = count; break;
                case BoardStreamType.GyroRate: GyroRate = count; break;
                case BoardStreamType.TaredAltitude: TaredAltitude = count; break;
                case BoardStreamType.Pressure: Pressure = count; break;
                case BoardStreamType.RawMagnetism: RawMagnetism = count; break;
                case BoardStreamType.ScrollSpeed: ScrollSpeed = count; break;
                case BoardStreamType.Velocity: Velocity = count; break;
                case BoardStreamType.AccelerationSums: AccelerationSums = count; break;
                default: throw new ArgumentOutOfRangeException(nameof(streamType));
            }
        }
    }
}
