namespace DradeTra.VM.Base
{
    /// <summary>
    /// How an accelerometer threshold detection ended.
    /// </summary>
    public enum AccelDetectionStatus
    {
        Ended,
        Failed,
        Canceled,
    }
}
