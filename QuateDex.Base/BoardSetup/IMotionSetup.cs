/*
 * Motion links exposed read-only, with a mutable variant whose Update replaces the whole list at
 * once.
 */
using System.Collections.Generic;
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{


    public interface IMotionSetup
    {
        IReadOnlyList<MotionLink> AxisMotionLinks { get; }
    }


    public interface IMotionSetupMutable : IMotionSetup
    {
        void Update(IReadOnlyList<MotionLink> axisMotionLinks);
    }
}
