using System;
using System.Linq;
using QuateDex.Base.Core;

namespace QuateDex.Base.Board
{
    /// <summary>
    /// Keys sent to a target device while a measured value lies between MinValue and MaxValue.
    /// </summary>
    public struct KeyTrigger : IEquatable<KeyTrigger>
    {
        /// <summary>
        /// Key slots of a trigger; unused slots hold 0.
        /// </summary>
        public const int KeysCount = 6;

        public bool IsEnabled;

        public KeyTarget Target;

        public byte Limit;

        public float MinValue;

        public float MaxValue;

        public short[] Keys;

        /// <summary>
        /// Delay before a held key repeats; only firmware 181 and later keeps it.
        /// </summary>
        public double RepeatDelay;

        /// <summary>
        /// A disabled trigger with all key slots free; each read gives its own Keys array.
        /// </summary>
        public static KeyTrigger Empty => new KeyTrigger
        {
            IsEnabled = false,
            Target = KeyTarget.Joystick,
            Limit = 0,
            MinValue = 0,
            MaxValue = 0,
            Keys = new short[KeysCount],
            RepeatDelay = 0
        };

        /// <summary>
        /// Keeps only the set keys that pass keep, moved to the front in their order, and frees
        /// the other slots; true when the keys changed.
        /// </summary>
        public bool CompactKeys(Func<short, bool> keep)
        {
            var kept = Keys.Where(key => key != 0 && keep(key)).ToList();
            var compacted = kept.Concat(Enumerable.Repeat((short)0, Keys.Length - kept.Count)).ToArray();
            var isChanged = !compacted.SequenceEqual(Keys);
            Keys = compacted;
            return isChanged;
        }

        public bool Equals(KeyTrigger other)
        {
            return IsEnabled == other.IsEnabled &&
                Target == other.Target &&
                Limit == other.Limit &&
                MinValue == other.MinValue &&
                MaxValue == other.MaxValue &&
                RepeatDelay == other.RepeatDelay &&
                (Keys ?? new short[0]).SequenceEqual(other.Keys ?? new short[0]);
        }

        public override bool Equals(object obj)
        {
            return obj is KeyTrigger other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsEnabled, Target, Limit, MinValue, MaxValue, RepeatDelay, (Keys ?? new short[0]).GetSequenceHashCode());
        }

        public static bool operator ==(KeyTrigger lhs, KeyTrigger rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(KeyTrigger lhs, KeyTrigger rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override string ToString()
        {
            return $"(IsEnabled = {IsEnabled}, Target = {Target}, Limit = {Limit}, MinValue = {MinValue}, MaxValue = {MaxValue}, Keys = {string.Join(";", Keys ?? new short[0])}, RepeatDelay = {RepeatDelay})";
        }
    }
}
