/*
 * Names the six axis-aligned directions a vector can point along.
 */
namespace QuateDex.Base.Core
{
    public enum VectorDirection
    {
        Forward,
        Backward,
        Left,
        Right,
        Down,
        Up
    }
}
