/*
 * Closed set of upload states, modelled as nested sealed subclasses of an abstract base, each
 * fixing its Description in its constructor. Only Loading carries data, a progress value. Nested
 * classes can reach the private Description setter because they sit inside the base.
 */
using System;

namespace QuateDex.Base.Peripheral.Wired
{
    public abstract class UploadStatus
    {
        public string Description { get; private set; }

        public sealed class Idle : UploadStatus
        {
            public Idle() { Description = "Idle"; }
        }

        public sealed class Failed : UploadStatus
        {
            public Failed() { Description = "Failed"; }
        }

        public sealed class Loading : UploadStatus, IEquatable<Loading>
        {
            public readonly double Progress;

            public Loading(double progress)
            {
                Progress = progress;

                Description = "Progress";
            }

            /// <summary>
            /// Values count as equal only when they differ by less than double.Epsilon, which in
            /// effect means exactly equal.
            /// </summary>
            public bool Equals(Loading other)
            {
                if (other == null) return false;

                return Math.Abs(Progress - other.Progress) < double.Epsilon;
            }
        }

        public sealed class Finished : UploadStatus
        {
            public Finished() { Description = "Finished"; }
        }

    }
}
