/*
 * Lifecycle states of a detector run: Idle, Progress, Ended and Canceled.
 */
namespace DradeTra.Model.SensorDetectors
{
    public enum SensorDetectorStatus
    {
        Idle,
        Progress,
        Ended,
        Canceled
    }
}
