/*
 * Mouse motion links plus a Mode that is only readable here.
 */
using System;

namespace QuateDex.Base.BoardSetup
{
    public interface IMouseSetup : IMotionSetup, IEquatable<IMouseSetup>
    {
        MouseMode Mode { get; }
    }
}
