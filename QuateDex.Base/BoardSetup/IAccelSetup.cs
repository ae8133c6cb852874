/*
 * Read access to the accelerometer axis links, comparable by value.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.Base.BoardSetup
{
    public interface IAccelSetup : IEquatable<IAccelSetup>
    {
        IReadOnlyList<AccelAxisLink> TriggerLinks { get; }
    }
}
