/*
 * Maps each ImageName to the file name of its picture, so code asking for an image by name gets a
 * fixed file string. The lookup table is a static dictionary filled once when the type is first
 * used and only read afterwards.
 */
using System.Collections.Generic;

namespace DradeTra.VM.Base
{
    public static class ImageNameExtensions
    {
        /// <summary>
        /// File names do not always follow the enum names, e.g. IconFirmwareUpload uses
        /// icon-chip.png and AxisDetection uses icon-calibration.png, so this table is the only
        /// mapping. The initializer calls Add for each pair, so a duplicated key throws during type
        /// initialization and makes every later use of this class fail.
        /// </summary>
        private static readonly Dictionary<ImageName, string> images = new Dictionary<ImageName, string>
        {
            { ImageName.PalmIdleFingerCalibration, "calibration-palm-idle.png" },
            { ImageName.ThumbBendingFingerCalibration, "calibration-thumb-bending.png" },
            { ImageName.IndexBendingFingerCalibration, "calibration-index-bending.png" },
            { ImageName.MiddleBendingFingerCalibration, "calibration-middle-bending.png" },
            { ImageName.RingerBendingFingerCalibration, "calibration-ringer-bending.png" },
            { ImageName.PinkyBendingFingerCalibration, "calibration-pinky-bending.png" },
            { ImageName.PalmBendingFingerCalibration, "calibration-palm-bending.png" },
            { ImageName.IconSerial, "icon-serial.png" },
            { ImageName.IconFirmware, "icon-firmware.png" },
            { ImageName.IconTemperature, "icon-temperature.png" },
            { ImageName.IconOrientation, "icon-orientation.png" },
            { ImageName.IconCompass, "icon-compass.png" },
            { ImageName.IconMouse, "icon-mouse.png" },
            { ImageName.IconKeyboard, "icon-keyboard.png" },
            { ImageName.IconJoystick, "icon-joystick.png" },
            { ImageName.IconFinger, "icon-finger.png" },
            { ImageName.IconInputAxis, "icon-input-axis.png" },
            { ImageName.IconAcceleration, "icon-acceleration.png" },
            { ImageName.IconBarometer, "icon-barometer.png" },
            { ImageName.IconFirmwareUpload, "icon-chip.png" },
            { ImageName.IconSettings, "icon-cubes.png" },
            { ImageName.IconDistress, "icon-lightning.png" },
            { ImageName.IconBatteryEmpty, "icon-battery-10.png" },
            { ImageName.IconBatteryLow, "icon-battery-40.png" },
            { ImageName.IconBatteryHigh, "icon-battery-80.png" },
            { ImageName.IconBatteryFull, "icon-battery-100.png" },
            { ImageName.IconLink, "icon-link.png" },
            { ImageName.IconUnlink, "icon-unlink.png" },
            { ImageName.IconSensor, "icon-sensor.png" },
            { ImageName.IconGlove, "icon-glove.png" },
            { ImageName.IconLeftGlove, "icon-left-glove.png" },
            { ImageName.IconRightGlove, "icon-right-glove.png" },
            { ImageName.IconCheckmark, "icon-checkmark.png" },
            { ImageName.IconProgress, "icon-progress.png" },
            { ImageName.IconAttention, "icon-attention.png" },
            { ImageName.IconTare, "icon-tare.png" },
            { ImageName.IconSave, "icon-save.png" },
            { ImageName.IconBluetooth, "icon-bluetooth.png" },
            { ImageName.AxisDetection, "icon-calibration.png" },
            { ImageName.IconCross, "icon-cross.png" },
            { ImageName.IconKey, "icon-key.png" },
            { ImageName.IconPlus, "icon-plus.png" },
            { ImageName.IconHeadset, "icon-headset.png" },
        };

        /// <summary>
        /// Plain indexer lookup: an ImageName with no entry in the table throws
        /// KeyNotFoundException instead of returning a fallback name.
        /// </summary>
        public static string GetPreferredName(this ImageName value) => images[value];
    }
}
