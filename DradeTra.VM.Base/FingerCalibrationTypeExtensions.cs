/*
 * Turns finger calibration flags into display text and maps a single finger sensor's placement to
 * its calibration flag.
 */
using DradeTra.Model.Entities;
using QuateDex.Base.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeTra.VM.Base
{
    public static class FingerCalibrationTypeExtensions
    {
        public static string GetString(this FingerCalibrationType type)
        {
            // Names are appended in fixed Thumb to Pinky order and joined with spaces; a type with
            // none of these flags yields an empty string.
            var texts = new List<string>();
            if (type.HasFlag(FingerCalibrationType.Thumb)) texts.Add("Thumb");
            if (type.HasFlag(FingerCalibrationType.Index)) texts.Add("Index");
            if (type.HasFlag(FingerCalibrationType.Middle)) texts.Add("Middle");
            if (type.HasFlag(FingerCalibrationType.Ringer)) texts.Add("Ringer");
            if (type.HasFlag(FingerCalibrationType.Pinky)) texts.Add("Pinky");

            return string.Join(" ", texts);
        }

        public static FingerCalibrationType ToCalibrationType(this FingerSensor sensor)
        {
            switch (sensor.Place)
            {
                case FingerPlace.Index: return FingerCalibrationType.Index;
                case FingerPlace.Middle: return FingerCalibrationType.Middle;
                case FingerPlace.Pinky: return FingerCalibrationType.Pinky;
                // FingerPlace.Ring maps to the flag named Ringer.
                case FingerPlace.Ring: return FingerCalibrationType.Ringer;
                case FingerPlace.Thumb: return FingerCalibrationType.Thumb;
            }

            // Any placement outside the five listed ends here with IndexOutOfRangeException rather
            // than a default flag.
            throw new IndexOutOfRangeException();
        }
    }
}
