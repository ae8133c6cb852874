/*
 * Detector contract: callers Start and Cancel a run and observe Progress, Status and the untyped
 * DetectedValue through property change notifications.
 */
using System;
using System.ComponentModel;

namespace DradeTra.Model.SensorDetectors
{
    public interface IBaseAxisDetector : INotifyPropertyChanged
    {
        double Progress { get; }
        SensorDetectorStatus Status { get; }
        object DetectedValue { get; }

        void Start();

        void Cancel();
    }
}
