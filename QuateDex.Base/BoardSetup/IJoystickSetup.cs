/*
 * Joystick motion links, inherited from IMotionSetup, with only equality added.
 */
using System;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public interface IJoystickSetup : IMotionSetup, IEquatable<IJoystickSetup>
    {
    }
}
