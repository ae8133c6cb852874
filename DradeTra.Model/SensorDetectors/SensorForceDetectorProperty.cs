/*
 * Holds a single property-name constant, Progress.
 */
using System;

namespace DradeTra.Model.SensorDetectors
{
    public static class SensorForceDetectorProperty
    {
        public const string Progress = "Progress";
    }
}
