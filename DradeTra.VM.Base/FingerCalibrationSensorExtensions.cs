/*
 * Maps a finger sensor's external type onto the matching calibration sensor kind, covering only
 * pressure and bending sensors.
 */
using DradeTra.Model.Entities;
using QuateDex.Base.Tools;
using System;

namespace DradeTra.VM.Base
{
    public static class FingerCalibrationSensorExtensions
    {
        public static FingerCalibrationSensor ToCalibrationSensor(this FingerSensor sensor)
        {
            // Only the sensor's Type is read, so sensors on different fingers with the same type
            // map alike.
            switch (sensor.Type)
            {
                case ExternalSensorType.Pressure: return FingerCalibrationSensor.Pressure;
                case ExternalSensorType.Bending: return FingerCalibrationSensor.Bending;
            }

            // Any other sensor type cannot be calibrated and throws.
            throw new IndexOutOfRangeException();
        }
    }
}
