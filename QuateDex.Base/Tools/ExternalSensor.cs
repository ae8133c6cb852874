/*
 * Base type for glove sensors identified by an integer tag, plus a static registry of ten finger
 * sensors, tags 0 to 9, with one pressure and one bending sensor per finger. RegisteredSensor
 * looks up a sensor by tag and throws KeyNotFoundException for an unknown tag.
 * ExternalSensorAssembly uses this registry to turn stored tags back into sensor objects.
 */
using System.Collections.Generic;

namespace QuateDex.Base.Tools
{
    public abstract class ExternalSensor
    {
        public int Tag { get; protected set; }
        /// <summary>
        /// Empty until a subclass sets it; FingerSensor fills it from the type and finger.
        /// </summary>
        public string Name { get; protected set; } = "";
        public ExternalSensorType Type { get; protected set; }
        /// <summary>
        /// Left false by this base; FingerSensor sets it to true for bending sensors.
        /// </summary>
        public bool IsValueInverted { get; protected set; }

        public ExternalSensor(int tag, ExternalSensorType type)
        {
            this.Tag = tag;
            this.Type = type;
        }

        public static ExternalSensor RegisteredSensor(int tag)
        {
            return RegisteredSensors[tag];
        }

        /// <summary>
        /// Each finger gets an even tag for pressure and the next odd tag for bending, from thumb
        /// (0 and 1) through pinky (8 and 9).
        /// </summary>
        public static FingerSensor ThumbPressure = new FingerSensor(0, ExternalSensorType.Pressure, FingerPlace.Thumb);
        public static FingerSensor ThumbBending = new FingerSensor(1, ExternalSensorType.Bending, FingerPlace.Thumb);

        public static FingerSensor IndexPressure = new FingerSensor(2, ExternalSensorType.Pressure, FingerPlace.Index);
        public static FingerSensor IndexBending = new FingerSensor(3, ExternalSensorType.Bending, FingerPlace.Index);

        public static FingerSensor MiddlePressure = new FingerSensor(4, ExternalSensorType.Pressure, FingerPlace.Middle);
        public static FingerSensor MiddleBending = new FingerSensor(5, ExternalSensorType.Bending, FingerPlace.Middle);

        public static FingerSensor RingPressure = new FingerSensor(6, ExternalSensorType.Pressure, FingerPlace.Ring);
        public static FingerSensor RingBending = new FingerSensor(7, ExternalSensorType.Bending, FingerPlace.Ring);

        public static FingerSensor PinkyPressure = new FingerSensor(8, ExternalSensorType.Pressure, FingerPlace.Pinky);
        public static FingerSensor PinkyBending = new FingerSensor(9, ExternalSensorType.Bending, FingerPlace.Pinky);

        /// <summary>
        /// Must stay below the sensor fields, because static initializers run in textual order;
        /// placed above them, the Tag reads would hit null fields.
        /// </summary>
        public static Dictionary<int, ExternalSensor> RegisteredSensors = new Dictionary<int, ExternalSensor>
        {
            [ThumbPressure.Tag] = ThumbPressure,
            [ThumbBending.Tag] = ThumbBending,

            [IndexPressure.Tag] = IndexPressure,
            [IndexBending.Tag] = IndexBending,

            [MiddlePressure.Tag] = MiddlePressure,
            [MiddleBending.Tag] = MiddleBending,

            [RingPressure.Tag] = RingPressure,
            [RingBending.Tag] = RingBending,

            [PinkyPressure.Tag] = PinkyPressure,
            [PinkyBending.Tag] = PinkyBending
        };
    }
}
