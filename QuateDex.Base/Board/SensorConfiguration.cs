/*
 * Three named sensor presets, Fast, Balanced and Smooth, with default numbering from zero.
 */
namespace QuateDex.Base.Board
{
    public enum SensorConfiguration
    {
        Fast,
        Balanced,
        Smooth
    }
}
