/*
 * Joystick motion-link setup alongside a static limit value; links are compared in order and can
 * be replaced wholesale through Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public static class JoystickLimits
    {
        public static int MaximumAxisMotionLinks = 10;
    }

    public class JoystickSetup : IJoystickSetup, IMotionSetupMutable
    {
        public IReadOnlyList<MotionLink> AxisMotionLinks { get; set; }

        public JoystickSetup()
        {
            // Array length is BoardDescriptor.JoystickMotionLinksCount, and each element starts at
            // MotionLink's default value.
            AxisMotionLinks = new MotionLink[BoardDescriptor.JoystickMotionLinksCount];
        }

        public JoystickSetup(IJoystickSetup other)
        {
            AxisMotionLinks = other.AxisMotionLinks.ToArray();
        }

        public override string ToString()
        {
            string str = "";

            int i = 0;
            foreach (var link in AxisMotionLinks)
            {
                // Produces entries like "0 = link, 1 = link, " with a trailing separator; an empty
                // list yields an empty string.
                str += $"{i} = {link}, ";
                i++;
            }

            return str;
        }

        public bool Equals(IJoystickSetup rhs)
        {
            return rhs != null && AxisMotionLinks.SequenceEqual(rhs.AxisMotionLinks);
        }

        public override int GetHashCode()
        {
            return AxisMotionLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        public void Update(IReadOnlyList<MotionLink> axisMotionLinks)
        {
            // Stores the given list itself, not a copy as the copy constructor makes, so later
            // changes to that list show here.
            AxisMotionLinks = axisMotionLinks;
        }
    }
}
