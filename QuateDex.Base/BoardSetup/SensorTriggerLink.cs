/*
 * Pairs a sensor descriptor with a primary and a secondary key trigger as a value type with
 * field-by-field equality. Both SetKeyTrigger overloads hand the struct by reference to
 * KeyTriggerLinkExtensions. A small string extension joins split pieces with a new separator.
 */
using QuateDex.Base.Board;
using System;
using System.Linq;

namespace QuateDex.Base.BoardSetup
{
    internal static class StringManipulator
    {
        /// <summary>
        /// Splits on any of the separators, drops empty pieces and joins the rest with newVal, so
        /// "a,,b" with ',' and "-" gives "a-b"; runs of separators collapse and leading or trailing
        /// ones vanish.
        /// </summary>
        public static string Replace(this string s, char[] separators, string newVal)
        {
            var parts = s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(newVal, parts);
        }
    }

    public struct SensorTriggerLink : IKeyTriggerLink, IEquatable<SensorTriggerLink>
    {
        public static SensorTriggerLink Initial = new SensorTriggerLink()
        {
            Info = SensorDescriptor.Predefined(SensorConfiguration.Balanced),
            PrimaryTrigger = KeyTrigger.Empty,
            SecondaryTrigger = KeyTrigger.Empty
        };

        public SensorDescriptor Info { get; set; }

        public KeyTrigger PrimaryTrigger { get; set; }
        public KeyTrigger SecondaryTrigger { get; set; }

        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            // Passing ref this makes the helper's change land on this instance rather than on a
            // copy.
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, index);
        }

        public void SetKeyTrigger(KeyTrigger keyTrigger, KeyTriggerRole role)
        {
            KeyTriggerLinkExtensions.SetKeyTrigger(ref this, keyTrigger, role);
        }

        public bool Equals(SensorTriggerLink rhs)
        {
            return Info == rhs.Info
                && PrimaryTrigger == rhs.PrimaryTrigger
                && SecondaryTrigger == rhs.SecondaryTrigger;
        }

        public override bool Equals(object obj)
        {
            if (obj is SensorTriggerLink)
            {
                var casted = (SensorTriggerLink)obj;
                return Equals(casted);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal links get equal hashes, and swapping the two triggers also gives the same
            // hash.
            return Info.GetHashCode() ^ PrimaryTrigger.GetHashCode() ^ SecondaryTrigger.GetHashCode();
        }

        public static bool operator ==(SensorTriggerLink lhs, SensorTriggerLink rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(SensorTriggerLink lhs, SensorTriggerLink rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            var triggers = string.Join(",", new[] { PrimaryTrigger, SecondaryTrigger }.Where(x => x.IsEnabled));
            // When neither trigger is enabled, the joined text is empty and the Triggers part is
            // left out.
            return triggers.Length < 1
                ? $"(Info = {Info})"
                : $"(Info = {Info}, Triggers = {triggers})";
        }
    }
}
