/*
 * Models a board's status as a closed set of nested subclasses: Empty, Disconnected with a reason,
 * Reading with a progress value, and Working. Each constructor sets a fixed Description.
 * IsEqualType compares only the runtime kind, while Disconnected and Reading add value equality on
 * their payload.
 */
using System;

namespace DradeTra.Model.Entities
{
    public abstract class BoardItemStatus
    {
        public string Description { get; private set; }
        /// <summary>
        /// Returns false for null; otherwise true when both are the same nested subclass, ignoring
        /// Reason or Progress.
        /// </summary>
        public bool IsEqualType(BoardItemStatus status)
        {
            if (status == null) return false;
            return this.GetType() == status.GetType();
        }
        
        public sealed class Empty : BoardItemStatus
        {
            public Empty()
            {
                Description = "Unassigned";
            }
        }

        public sealed class Disconnected : BoardItemStatus, IEquatable<Disconnected>
        {
            /// <summary>
            /// Shared instance for the plain not-connected case, so callers need not build a new
            /// reason each time.
            /// </summary>
            public static readonly Disconnected Default = new Disconnected("Board is not connected");
            public readonly string Reason;
            public Disconnected(string reason)
            {
                Reason = reason;
                Description = "Disconnected";
            }
            public bool Equals(Disconnected other)
            {
                // A null other matches only when this Reason is also null, because other?.Reason
                // is then null.
                return Reason == other?.Reason;
            }
        }

        public sealed class Reading : BoardItemStatus, IEquatable<Reading>
        {
            public readonly double Progress;
            public Reading(double progress)
            {
                Progress = progress;
                Description = "Reading";
            }
            public bool Equals(Reading other)
            {
                if (other == null) return false;
                // double.Epsilon is the smallest positive double, so this test in practice
                // requires the two progress values to be exactly equal.
                return Math.Abs(Progress - other.Progress) < double.Epsilon;
            }
        }
        public sealed class Working : BoardItemStatus
        {
            public Working()
            {
                Description = "Working";
            }
        }
    }
}
