/*
 * Read access to the barometer key triggers, comparable by value.
 */
using System;
using System.Collections.Generic;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public interface IBarometerSetup : IEquatable<IBarometerSetup>
    {
        IReadOnlyList<KeyTrigger> Triggers { get; }
    }
}
