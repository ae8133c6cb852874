/*
 * Distinguishes the two kinds of external sensor: pressure and bending.
 */
namespace QuateDex.Base.Tools
{
    public enum ExternalSensorType
    {
        Pressure,
        Bending
    }
}
