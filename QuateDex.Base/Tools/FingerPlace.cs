/*
 * Identifies the five fingers of a hand, thumb through pinky.
 */
namespace QuateDex.Base.Tools
{
    public enum FingerPlace
    {
        Thumb,
        Index,
        Middle,
        Ring,
        Pinky
    }
}
