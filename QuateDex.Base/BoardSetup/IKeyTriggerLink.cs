/*
 * A pair of key triggers, primary and secondary, both settable.
 */
using QuateDex.Base.Board;

namespace QuateDex.Base.BoardSetup
{
    public interface IKeyTriggerLink
    {
        KeyTrigger PrimaryTrigger { get; set; }
        KeyTrigger SecondaryTrigger { get; set; }
    }
}
