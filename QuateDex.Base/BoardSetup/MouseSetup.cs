/*
 * Mouse motion-link setup with an absolute or relative mode; equality and hashing include the mode
 * as well as the ordered links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public class MouseSetup : IMouseSetup, IMotionSetupMutable
    {
        public MouseMode Mode { get; set; }

        public IReadOnlyList<MotionLink> AxisMotionLinks { get; set; }

        public MouseSetup()
        {
            // New setups start in Absolute mode with BoardDescriptor.MouseMotionLinksCount links
            // at MotionLink's default value.
            Mode = MouseMode.Absolute;
            AxisMotionLinks = new MotionLink[BoardDescriptor.MouseMotionLinksCount];
        }

        public MouseSetup(IMouseSetup other)
        {
            Mode = other.Mode;
            AxisMotionLinks = other.AxisMotionLinks.ToArray();
        }

        public override string ToString()
        {
            string str = "";
            str += $"Mode = {Mode}";

            int i = 0;
            foreach (var link in AxisMotionLinks)
            {
                // Gives "Mode = Absolute, 0 = link, 1 = link" with no trailing separator, unlike
                // the joystick format.
                str += $", {i} = {link}";
                i++;
            }

            return str;
        }

        public bool Equals(IMouseSetup rhs)
        {
            return rhs != null && Mode == rhs.Mode && AxisMotionLinks.SequenceEqual(rhs.AxisMotionLinks);
        }

        public override int GetHashCode()
        {
            var linksHash = AxisMotionLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
            return Mode.GetHashCode() ^ linksHash;
        }

        public void Update(IReadOnlyList<MotionLink> axisMotionLinks)
        {
            // Replaces only the links, storing the given list without copying; Mode is left
            // unchanged.
            AxisMotionLinks = axisMotionLinks;
        }
    }
}
