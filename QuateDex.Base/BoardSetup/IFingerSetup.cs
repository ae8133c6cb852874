/*
 * Read access to the per-sensor trigger links, comparable by value.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.Base.BoardSetup
{
    public interface IFingerSetup : IEquatable<IFingerSetup>
    {
        IReadOnlyList<SensorTriggerLink> Sensors { get; }
    }
}
