/*
 * Records the per-channel minimum and maximum of the board's sensor-state stream over a measuring
 * window, which is 8000 ms by default. Start requests the stream and subscribes OnBoardStream. A
 * background loop then waits in ticks of up to 64 ms, posting progress to the synchronization
 * context captured at construction, until time runs out or Status becomes Canceled. Track widens
 * the stored bounds with each sample, and IsDetected turns true after the first one. Cancel posts
 * its status change to the same context, and it leaves a run that has already Ended untouched.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace DradeTra.Model.SensorDetectors
{
    /// <summary>
    /// Presents task that detects axis based on sensors data.
    /// </summary>
    /// <remarks>
    /// It is used if device has no compass.
    /// </remarks>
    public class SensorForceDetector : INotifyPropertyChanged
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Window length in milliseconds, fixed at construction.
        /// </summary>
        private readonly long measureTime;
        private const long tickTime = 64;
        private readonly SynchronizationContext runContext;

        private SensorDetectorStatus status;

        /// <summary>
        /// Gets a board
        /// </summary>
        public BoardItem Board { get; private set; }

        /// <summary>
        /// Gets task progress
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Gets detected minimum value.
        /// </summary>
        public float[] DetectedMinValue { get; private set; }

        /// <summary>
        /// Gets detected maximum value.
        /// </summary>
        public float[] DetectedMaxValue { get; private set; }

        /// <summary>
        /// Gets task status.
        /// </summary>
        public SensorDetectorStatus Status
        {
            get => status;

            // Raises the Status notification itself, whereas Progress does not, which is why Start
            // and the progress updates raise the Progress notification by hand.
            protected set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether required value was detected.
        /// </summary>
        public bool IsDetected => DetectedMinValue != null && DetectedMaxValue != null;

        /// <summary>
        /// Property notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of <see cref="SensorForceDetector"/> class.
        /// </summary>
        /// <param name="board">Target board</param>
        /// <param name="measureTime">Measure time.</param>
        public SensorForceDetector(BoardItem board, long measureTime = 8000)
        {
            Board = board;
            this.measureTime = measureTime;
            // Progress, Status and the cancel request are all posted to this context.
            runContext = SynchronizationContext.Current;
        }

        /// <inheritdoc/>
        public async void Start()
        {
            // True while the stream may be held, so that only then does the catch block release
            // it.
            var requested = false;
            try
            {
                Status = SensorDetectorStatus.Progress;
                Progress = 0d;
                NotifyPropertyChanged("Progress");

                requested = true;
                await Board.RequestStreamAsync(BoardStreamType.SensorsState);
                Board.Peripheral.StreamReceived += OnBoardStream;

                await Task.Run(() =>
                {
                    // Milliseconds are derived from DateTime ticks to match measureTime.
                    long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    long endTime = startTime + measureTime;

                    long currentTime = startTime;

                    while (currentTime < endTime && !IsCanceled)
                    {
                        // Sleeps the shorter of a tick and the remaining time, so with 40 ms left
                        // it waits 40 rather than 64.
                        Task.Delay((int)Math.Min(endTime - currentTime, tickTime))
                            .Wait();

                        currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        // Progress is elapsed over total, capped at 1: with the default 8000 ms,
                        // 2000 ms in gives 0.25.
                        runContext.Post(
                            obj =>
                            {
                                var elapsedTime = (double)(currentTime - startTime);
                                var totalTime = (double)(endTime - startTime);
                                Progress = Math.Min(elapsedTime / totalTime, 1);
                                NotifyPropertyChanged("Progress");
                            }, null);
                    }

                    // Runs on the context after the loop ends; a canceled run returns early and
                    // keeps its Canceled status.
                    runContext.Post(
                        obj =>
                        {
                            if (IsCanceled)
                            {
                                return;
                            }

                            Status = SensorDetectorStatus.Ended;
                        }, null);
                });

                // Samples stop reaching Track before the stream is released.
                Board.Peripheral.StreamReceived -= OnBoardStream;

                requested = false;
                await Board.ReleaseStreamAsync(BoardStreamType.SensorsState);
            }
            catch (Exception e)
            {
                logger.Error("Exception while calibration " + e.Message);
                // A failed run ends as canceled and gives back the stream it asked for.
                if (Status == SensorDetectorStatus.Progress)
                    Status = SensorDetectorStatus.Canceled;
                if (requested)
                {
                    if (Board.Peripheral != null)
                        Board.Peripheral.StreamReceived -= OnBoardStream;
                    _ = Board.ReleaseStreamAsync(BoardStreamType.SensorsState);
                }
            }
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            // The status change is posted rather than set directly, so the loop sees the cancel
            // only after the context has run it. A run already marked Ended stays Ended.
            runContext.Post(
            obj =>
            {
                if (Status != SensorDetectorStatus.Ended)
                {
                    Status = SensorDetectorStatus.Canceled;
                }
            }, null);
        }

        /// <summary>
        /// Checked by the background loop on every tick.
        /// </summary>
        private bool IsCanceled => Status == SensorDetectorStatus.Canceled;

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.SensorsState)
            {
                var data = e as BoardFloatSequenceEventArgs;
                Track(data.Value);
            }
        }

        private void Track(float[] sensorsState)
        {
            float[] min = DetectedMinValue;
            float[] max = DetectedMaxValue;

            // The first sample seeds both bounds with separate copies, so the later in-place
            // updates do not change the array carried by the event.
            if (min == null && max == null)
            {
                min = sensorsState.Clone() as float[];
                max = sensorsState.Clone() as float[];
            }
            else
            {
                // A sample whose length differs from the stored bounds is skipped, and the bounds
                // stay as they were.
                if (sensorsState.Length == max.Length && sensorsState.Length == max.Length)
                {
                    for (int i = 0; i < sensorsState.Length; ++i)
                    {
                        // With a min of [1,5], a max of [3,5] and a sample of [2,7], the new min
                        // is [1,5] and the new max is [3,7].
                        var minValue = Math.Min(sensorsState[i], min[i]);
                        var maxValue = Math.Max(sensorsState[i], max[i]);

                        min[i] = minValue;
                        max[i] = maxValue;
                    }
                }
            }

            // After the first sample these are the same arrays, already updated in place.
            DetectedMinValue = min;
            DetectedMaxValue = max;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
