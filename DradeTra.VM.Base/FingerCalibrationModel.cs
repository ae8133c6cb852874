/*
 * Drives a timed finger calibration as a sequence of stages and turns the detector's progress into
 * the current stage, prompt text and picture. The constructor builds the stage list from the
 * sensor flags, starts on its first stage and hands the detector StageMilliseconds per stage. Each
 * Progress change from the detector is mapped to a stage index. Message and Image are re-announced
 * only when that stage changes, while Progress is re-announced on every change.
 */
using DradeTra.Model.Entities;
using DradeTra.Model.SensorDetectors;
using QuateDex.Base.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeTra.VM.Base
{
    public class FingerCalibrationModel<ImageSource> : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every stage gets an equal slice: with both sensor flags there are four stages, so the
        /// detector receives 4 * 4000 = 16000.
        /// </summary>
        private const long StageMilliseconds = 4000;

        private readonly BoardItem board;

        private readonly FingerCalibrationType type;

        private readonly IReadOnlyList<Stage> stages;

        private readonly IImageFetcher<ImageSource> imageFetcher;

        private Stage currentStage;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ImageSource Image
        {
            get
            {
                var imageName = ImageName.PalmIdleFingerCalibration;
                switch (currentStage)
                {
                    case Stage.Bending:
                    case Stage.Pressing:
                        // All is tested first so a multi-finger type shows the palm picture;
                        // otherwise the first single finger matched in Thumb to Pinky order wins,
                        // and with no match the idle palm image stays.
                        if (type.HasFlag(FingerCalibrationType.All)) imageName = ImageName.PalmBendingFingerCalibration;
                        else if (type.HasFlag(FingerCalibrationType.Thumb)) imageName = ImageName.ThumbBendingFingerCalibration;
                        else if (type.HasFlag(FingerCalibrationType.Index)) imageName = ImageName.IndexBendingFingerCalibration;
                        else if (type.HasFlag(FingerCalibrationType.Middle)) imageName = ImageName.MiddleBendingFingerCalibration;
                        else if (type.HasFlag(FingerCalibrationType.Ringer)) imageName = ImageName.RingerBendingFingerCalibration;
                        else if (type.HasFlag(FingerCalibrationType.Pinky)) imageName = ImageName.PinkyBendingFingerCalibration;
                        break;
                    case Stage.Unbending:
                    case Stage.Unpressing:
                        imageName = ImageName.PalmIdleFingerCalibration;
                        break;
                }

                return imageFetcher.GetImage(imageName);
            }
        }

        public string Message
        {
            get
            {
                var message = "";

                switch (currentStage)
                {
                    case Stage.Bending:
                        message = $"Please bend your {GetPhalanxString(type)}.";
                        break;
                    case Stage.Unbending:
                        message = $"Please unbend your {GetPhalanxString(type)}.";
                        break;
                    case Stage.Pressing:
                        message = $"Please press your {GetTipsString(type)}.";
                        break;
                    case Stage.Unpressing:
                        message = $"Please unpress your {GetTipsString(type)}.";
                        break;
                }

                // The note about automatic calibration follows the stage prompt after a \n\r
                // break.
                return $"{message}\n\rSensor will be calibrated automatically.";
            }
        }

        public double Progress => Detector.Progress;

        public SensorForceDetector Detector { get; }

        public void Cancel() => Detector.Cancel();

        public FingerCalibrationModel(BoardItem board, FingerCalibrationType type, FingerCalibrationSensor sensor, IImageFetcher<ImageSource> imageFetcher)
        {
            this.board = board;
            this.type = type;
            this.imageFetcher = imageFetcher;

            // If the sensor has neither Pressure nor Bending, the list is empty and First() throws
            // InvalidOperationException, so the model cannot be built.
            this.stages = GetStages(sensor);
            this.currentStage = stages.First();
            this.Detector = new SensorForceDetector(board, stages.Count * StageMilliseconds);
            this.Detector.PropertyChanged += Detector_PropertyChanged;
        }

        private void Detector_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Detector.Progress))
            {
                // Progress is split evenly across stages: with four stages, 0.6 gives (int)2.4 =
                // 2, the third stage; Math.Min keeps a progress of 1 (index 4) on the last stage.
                var index = Math.Min((int)(Detector.Progress * stages.Count), stages.Count - 1);
                if (currentStage != stages[index])
                {
                    currentStage = stages[index];
                    NotifyPropertyChanged(nameof(Message));
                    NotifyPropertyChanged(nameof(Image));
                }

                NotifyPropertyChanged(nameof(Progress));
            }
        }
        private void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        private static IReadOnlyList<Stage> GetStages(FingerCalibrationSensor sensor)
        {
            var stages = new List<Stage>();

            // Pressure stages are added before bending stages, so list order, not the Stage enum
            // values, sets the sequence: both flags give Pressing, Unpressing, Bending, Unbending.
            if (sensor.HasFlag(FingerCalibrationSensor.Pressure)) stages.AddRange(new[] { Stage.Pressing, Stage.Unpressing });
            if (sensor.HasFlag(FingerCalibrationSensor.Bending)) stages.AddRange(new[] { Stage.Bending, Stage.Unbending });

            return stages;
        }

        private static string GetTipsString(FingerCalibrationType type)
        {
            // Anything other than the full set is named finger by finger, e.g. Index and Middle
            // give "Index Middle Fingertip".
            if (type.HasFlag(FingerCalibrationType.All)) return "Fingertips";

            return type.GetString() + " Fingertip";
        }

        private static string GetPhalanxString(FingerCalibrationType type)
        {
            if (type.HasFlag(FingerCalibrationType.All)) return "Fingers";

            return type.GetString() + " Finger";
        }

        /// <summary>
        /// Used only for comparison and switching; its numeric values do not decide the order in
        /// which stages run.
        /// </summary>
        private enum Stage : int
        {
            Bending = 0,
            Unbending = 1,
            Pressing = 2,
            Unpressing = 3,
        }
    }
}
