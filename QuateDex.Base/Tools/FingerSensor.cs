/*
 * Finger-mounted external sensor. The constructor records the finger, derives a display name from
 * the sensor type and finger, and marks bending sensors as having inverted values.
 */
namespace QuateDex.Base.Tools
{
    public class FingerSensor : ExternalSensor
    {
        public FingerPlace Place { get; protected set; }

        /// <summary>
        /// A type other than Pressure or Bending, or a finger outside the five listed, falls
        /// through to IndexOutOfRangeException, so constructing such a sensor fails.
        /// </summary>
        static string GetName(ExternalSensorType type, FingerPlace place)
        {
            switch (type)
            {
                case ExternalSensorType.Pressure:
                {
                    switch (place)
                    {
                        case FingerPlace.Thumb: return "Thumb Pressure";
                        case FingerPlace.Index: return "Index Pressure";
                        case FingerPlace.Middle: return "Middle Pressure";
                        case FingerPlace.Ring: return "Ring Pressure";
                        case FingerPlace.Pinky: return "Pinky Pressure";
                    }

                    break;
                }
                case ExternalSensorType.Bending:
                {
                    switch (place)
                    {
                        case FingerPlace.Thumb: return "Thumb Bending";
                        case FingerPlace.Index: return "Index Bending";
                        case FingerPlace.Middle: return "Middle Bending";
                        case FingerPlace.Ring: return "Ring Bending";
                        case FingerPlace.Pinky: return "Pinky Bending";
                    }
                    break;
                }
            }

            throw new System.IndexOutOfRangeException();
        }

        public FingerSensor(int tag, ExternalSensorType type, FingerPlace place) : base(tag, type)
        {
            Place = place;
            Name = GetName(type, place);
            // Reads the Type already set by the base constructor, which runs first; only bending
            // sensors are marked inverted.
            IsValueInverted = Type == ExternalSensorType.Bending;
        }
    }
}
