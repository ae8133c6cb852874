/*
 * Read access to the input axis trigger links, comparable by value.
 */
using System;
using System.Collections.Generic;

namespace QuateDex.Base.BoardSetup
{
    public interface IInputAxisSetup : IEquatable<IInputAxisSetup>
    {
        IReadOnlyList<InputAxisLink> TriggerLinks { get; }
    }
}
