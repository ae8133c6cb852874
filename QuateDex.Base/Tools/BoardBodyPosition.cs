/*
 * Names four board positions, a sensor or a glove per side.
 */
namespace QuateDex.Base.Tools
{
    public enum BoardBodyPosition
    {
        LeftSensor,
        LeftGlove,
        RightSensor,
        RightGlove
    }
}
