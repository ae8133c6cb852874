/*
 * Cartesian axes X, Y and Z, numbered zero to two.
 */
namespace QuateDex.Base.Core
{
    public enum CartesianAxis
    {
        X = 0,
        Y = 1,
        Z = 2
    }
}
