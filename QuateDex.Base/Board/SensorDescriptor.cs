using System;
using System.Runtime.InteropServices;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Range, hysteresis and filtering of one external sensor slot; register layout of the board.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SensorDescriptor : IEquatable<SensorDescriptor>
    {
        public float MinValue;

        public float MaxValue;

        public float HysteresisValue;

        /// <summary>
        /// Seconds a value must hold before the board acts on it.
        /// </summary>
        public float ConfidenceTime;

        /// <summary>
        /// Weight of a new sample in the board's low-pass filter, 0 to 1; smaller is smoother.
        /// </summary>
        public float FilterFactor;

        public byte Tag;

        /// <summary>
        /// Descriptor of a preset: faster presets filter less and confirm sooner.
        /// </summary>
        public static SensorDescriptor Predefined(SensorConfiguration configuration)
        {
            var result = new SensorDescriptor
            {
                MinValue = 0,
                MaxValue = 512,
                HysteresisValue = 8,
                Tag = 0
            };

            switch (configuration)
            {
                case SensorConfiguration.Fast:
                    result.ConfidenceTime = 0.02f;
                    result.FilterFactor = 0.8f;
                    break;
                case SensorConfiguration.Balanced:
                    result.ConfidenceTime = 0.05f;
                    result.FilterFactor = 0.5f;
                    break;
                case SensorConfiguration.Smooth:
                    result.ConfidenceTime = 0.1f;
                    result.FilterFactor = 0.2f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(configuration));
            }

            return result;
        }

        public bool Equals(SensorDescriptor other)
        {
            return MinValue == other.MinValue &&
                MaxValue == other.MaxValue &&
                HysteresisValue == other.HysteresisValue &&
                ConfidenceTime == other.ConfidenceTime &&
                FilterFactor == other.FilterFactor &&
                Tag == other.Tag;
        }

        public override bool Equals(object obj)
        {
            return obj is SensorDescriptor other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(MinValue, MaxValue, HysteresisValue, ConfidenceTime, FilterFactor, Tag);
        }

        public static bool operator ==(SensorDescriptor lhs, SensorDescriptor rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(SensorDescriptor lhs, SensorDescriptor rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override string ToString()
        {
            return $"(MinValue = {MinValue}, MaxValue = {MaxValue}, HysteresisValue = {HysteresisValue}, ConfidenceTime = {ConfidenceTime}, FilterFactor = {FilterFactor}, Tag = {Tag})";
        }
    }
}
