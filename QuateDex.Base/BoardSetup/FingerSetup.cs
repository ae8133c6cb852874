/*
 * Holds one SensorTriggerLink per board sensor and compares setups by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public class FingerSetup : IFingerSetup, IEquatable<IFingerSetup>
    {
        #region Public Properties

        public IReadOnlyList<SensorTriggerLink> Sensors { get; set; }

        #endregion

        #region Constructor

        public FingerSetup()
        {
            // Starts with BoardDescriptor.SensorsCount copies of SensorTriggerLink.Initial, so a
            // new setup has one entry per sensor.
            Sensors = Enumerable.Repeat(SensorTriggerLink.Initial, BoardDescriptor.SensorsCount).ToArray();
        }

        public FingerSetup(IFingerSetup other)
        {
            // ToArray gives this setup its own array, so replacing an element in one setup's array
            // does not affect the other.
            Sensors = other.Sensors.ToArray();
        }

        #endregion

        #region IEquatable<T> implementation

        public bool Equals(IFingerSetup rhs)
        {
            // Order matters: the same links in a different order are not equal.
            return rhs != null && Sensors.SequenceEqual(rhs.Sensors);
        }

        public override int GetHashCode()
        {
            // XOR of element hashes ignores order, so equal setups always hash alike, though
            // reordered setups collide too.
            return Sensors.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        #endregion

        public override string ToString()
        {
            return String.Join(", ", Sensors);
        }
    }
}
