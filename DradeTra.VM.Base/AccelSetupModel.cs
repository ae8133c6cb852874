/*
 * Lets a user configure accelerometer key triggers for a board by editing a local AccelSetup one
 * axis and trigger role at a time. Live linear-acceleration stream samples are projected onto the
 * selected axis and posted to the captured synchronization context for display. A detector can
 * measure a vector and store its length as the selected trigger's minimum value. Changes reach the
 * board only when Commit assigns the setup back, which also runs when the board raises
 * DataRequested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DradeTra.Model;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using DradeTra.Model.SensorDetectors;
using QuateDex.Base;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Core;
using Board = QuateDex.Base.Board;

namespace DradeTra.VM.Base
{
    public class AccelSetupModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public IReadOnlyList<AccelAxis> Axes { get; }

        #region Normalization
        public const float NormalizationThreshold = 5;
        #endregion

        /// <summary>
        /// Upper bound that FixInconsistence writes into every key trigger of every link.
        /// </summary>
        private const float maxKeyTriggerValue = 32;

        private readonly BoardItem board;
        /// <summary>
        /// Board_Stream posts through this, so the model must be constructed on a thread where
        /// SynchronizationContext.Current is set.
        /// </summary>
        private readonly SynchronizationContext syncContext;

        public AccelSetup Setup { get; }

        private KeyTriggerPosition triggerType;
        private AccelAxisDetector accelAxisDetector;
        private AccelAxis axis;

        public AccelAxis Axis
        {
            get => axis;
            set
            {
                axis = value;
                // KeyTrigger is read from the selected axis's links, so bound views must re-read
                // it after the axis changes.
                NotifyPropertyChanged(nameof(KeyTrigger));
            }
        }

        public KeyTriggerPosition TriggerType
        {
            get => triggerType;
            set
            {
                triggerType = value;
                NotifyPropertyChanged(nameof(TriggerType));
                NotifyPropertyChanged(nameof(KeyTrigger));
            }
        }

        public double DetectionProgress => accelAxisDetector?.Progress ?? 0;

        public IReadOnlyList<KeyTriggerPosition> TriggerTypes { get; } = new List<KeyTriggerPosition>
        {
            new KeyTriggerPosition(KeyTriggerRole.Primary),
            new KeyTriggerPosition(KeyTriggerRole.Secondary)
        };

        public AccelSetupModel(BoardItem board)
        {
            this.board = board;
            syncContext = SynchronizationContext.Current;

            // All edits go to this AccelSetup; the board sees them only when Commit assigns it
            // back.
            Setup = new AccelSetup(board.AccelSetup);
            Axes = board.GetAccelAxes();
            axis = Axes.First();
            triggerType = TriggerTypes.First();
            // Runs after Axes is loaded because links are laid out two per axis, so TriggerLinks
            // needs at least 2 × Axes.Count entries.
            FixInconsistence();

            board.Stream += Board_Stream;
            board.DataRequested += Board_DataRequested;
        }

        private void Board_DataRequested(object sender)
        {
            Commit();
        }

        private void Board_Stream(object sender, Board.BoardStreamEventArgs e)
        {
            if (e.StreamType != Board.BoardStreamType.LinearAcceleration)
                return;

            // Stream events can arrive off the UI thread; posting keeps LiveValue and its
            // notifications on the constructing thread's context.
            syncContext.Post(item =>
            {
                var accel = ((Board.BoardFloatVectorEventArgs)e).Value;
                // The projection is scaled by 1000, and LiveNormalizedValue divides that back out
                // and by NormalizationThreshold, so a projection of 2.5 gives LiveValue 2500 and a
                // normalized value of 0.5.
                LiveValue = Axis.ProjectValue(accel) * 1000;
            }, null);
        }

        public Board.KeyTrigger KeyTrigger
        {
            get
            {
                // Axis i owns links 2i and 2i+1 (e.g. axis 1 owns links 2 and 3); the getter reads
                // only the first of the pair.
                var axisIndex = Axes.IndexOf(Axis);
                var returnValue = Setup.TriggerLinks[axisIndex * 2].GetKeyTrigger(TriggerType.Identifier);
                // Callers change the returned trigger and assign it back, as Detect does, which is
                // only an independent copy when KeyTrigger is a struct.
                if (!returnValue.GetType().IsValueType)
                {
                    throw new InvalidOperationException("Expected struct to allow it copying");
                }
                return returnValue;
            }
            set
            {
                var keyTrigger = value;
                if (!keyTrigger.GetType().IsValueType)
                {
                    throw new InvalidOperationException("Expected struct to allow it copying");
                }
                var axisIndex = Axes.IndexOf(Axis);
                // Each link is changed in a copied array and the whole array is reassigned, so the
                // change goes through the TriggerLinks setter.
                var accelAxisLinks = Setup.TriggerLinks.ToArray();
                // Writes the same trigger to both links of the axis so both signed directions stay
                // in step, and enables or disables each link to match the trigger.
                for (var i = axisIndex * 2; i < axisIndex * 2 + 2; i++)
                {
                    var accelAxisLink = accelAxisLinks[i];
                    accelAxisLink.SetKeyTrigger(keyTrigger, TriggerType.Identifier);
                    accelAxisLink.IsEnabled = keyTrigger.IsEnabled;
                    accelAxisLinks[i] = accelAxisLink;
                }

                Setup.TriggerLinks = accelAxisLinks;
            }
        }

        private double liveValue;
        public double LiveValue
        {
            get => liveValue;
            private set
            {
                liveValue = value;
                NotifyPropertyChanged(nameof(LiveValue));
                NotifyPropertyChanged(nameof(LiveNormalizedValue));
            }
        }

        public double LiveNormalizedValue
        {
            get => liveValue / 1000 / NormalizationThreshold;
        }

        public void Commit()
        {
            board.AccelSetup = Setup;
        }

        public void Detect(Action<AccelDetectionStatus> completion)
        {
            // Only one detection may run at a time; the handler below clears accelAxisDetector
            // when the detector ends or is canceled.
            if (accelAxisDetector != null)
                throw new InvalidOperationException();

            var detector = new AccelAxisDetector(board);
            detector.PropertyChanged += (o, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(AccelAxisDetector.Progress):
                        NotifyPropertyChanged(nameof(DetectionProgress));
                        break;
                    case nameof(AccelAxisDetector.Status):
                        if (detector.Status == SensorDetectorStatus.Ended)
                        {
                            accelAxisDetector = null;

                            if (detector.DetectedValue != null)
                            {
                                // Only the length of the detected vector is kept, as the MinValue
                                // of the selected axis and role's trigger.
                                var direction = ((Vector3f?)detector.DetectedValue).Value;
                                var keyTrigger = KeyTrigger;
                                keyTrigger.MinValue = direction.Length;
                                KeyTrigger = keyTrigger;

                                completion?.Invoke(AccelDetectionStatus.Ended);
                            }
                            else
                            {
                                completion?.Invoke(AccelDetectionStatus.Failed);
                            }
                        }
                        else if (detector.Status == SensorDetectorStatus.Canceled)
                        {
                            accelAxisDetector = null;

                            completion?.Invoke(AccelDetectionStatus.Canceled);
                        }
                        break;
                }
            };
            // Set before Start so that a status change raised during Start can still clear it.
            accelAxisDetector = detector;
            detector.Start();
        }

        public void CancelDetection()
        {
            accelAxisDetector?.Cancel();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For axis i, link 2i gets the axis's RealAxis and link 2i+1 its negation, and each of the
        /// AccelTriggersCount triggers on every link has MaxValue set to maxKeyTriggerValue.
        /// </summary>
        private void FixInconsistence()
        {
            var signs = new[] { 1f, -1f };
            var accelAxisLinks = Setup.TriggerLinks.ToArray();
            for (var i = 0; i < Axes.Count; i++)
            {
                var axis = Axes[i];
                for (var j = 0; j < 2; j++)
                {
                    var accelAxisLink = accelAxisLinks[i * 2 + j];
                    accelAxisLink.RealAxis = axis.RealAxis * signs[j];
                    for (var k = 0; k < Board.BoardDescriptor.AccelTriggersCount; k++)
                    {
                        var keyTrigger = accelAxisLink.GetKeyTrigger(k);
                        keyTrigger.MaxValue = maxKeyTriggerValue;
                        accelAxisLink.SetKeyTrigger(keyTrigger, k);
                    }
                    accelAxisLinks[i * 2 + j] = accelAxisLink;
                }
            }

            Setup.TriggerLinks = accelAxisLinks;
        }
    }
}
