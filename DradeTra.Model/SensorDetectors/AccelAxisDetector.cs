/*
 * Finds the strongest linear acceleration a board reports over a four-second window, optionally
 * keeping only the part that points along an expected direction. Start sets the run in progress
 * and requests the linear acceleration stream. It then subscribes OnBoardStream and runs a
 * background loop that sleeps in short steps, posting progress to the context captured at
 * construction, until time runs out or Status turns Canceled. Afterwards it unsubscribes and
 * releases the stream, while each incoming sample goes through Track, which keeps the longest
 * vector seen and exposes it as DetectedValue.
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
    /// Detects an accelerometer axis
    /// </summary>
    public class AccelAxisDetector : IBaseAxisDetector, INotifyPropertyChanged
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Captured in the constructor; the background loop posts Progress and Status changes here
        /// so PropertyChanged is raised on that context, not on the worker thread.
        /// </summary>
        private readonly SynchronizationContext runContext;
        /// <summary>
        /// Length of the measuring window in milliseconds.
        /// </summary>
        private const int measureTime = 4000;
        /// <summary>
        /// Longest wait between two progress updates, in milliseconds.
        /// </summary>
        private const int tickTime = 64;

        private double progress;

        private SensorDetectorStatus status;

        /// <summary>
        /// Stays null until the first sample arrives, then holds the longest weighted acceleration
        /// seen.
        /// </summary>
        private Vector3f? detectedAcceleration;

        /// <inheritdoc/>
        public BoardItem Board { get; }

        /// <inheritdoc/>
        public double Progress
        {
            get => progress;

            private set
            {
                progress = value;
                NotifyPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Gets or sets the direction of axis
        /// </summary>
        public Vector3f? ExpectedDirection { get; set; }

        /// <inheritdoc/>
        public object DetectedValue => detectedAcceleration;

        /// <inheritdoc/>
        public SensorDetectorStatus Status
        {
            get => status;

            private set
            {
                status = value;
                NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Property notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc/>
        public async void Start()
        {
            // Records whether the stream may be held, so the catch block releases it only in that
            // case.
            var requested = false;
            try
            {
                Status = SensorDetectorStatus.Progress;
                Progress = 0;

                // Set before the request, so a request that throws also leads to a release
                // attempt.
                requested = true;
                await Board.RequestStreamAsync(BoardStreamType.LinearAcceleration);
                Board.Peripheral.StreamReceived += OnBoardStream;

                await Task.Run(() =>
                {
                    // DateTime ticks are converted to milliseconds so they compare directly with
                    // measureTime.
                    long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    long endTime = startTime + measureTime;
                    long currentTime = startTime;

                    while (currentTime < endTime && !IsCanceled)
                    {
                        // Waits a full tick or only the remaining time, whichever is shorter: with
                        // 100 ms left it waits 64, with 30 ms left it waits 30.
                        Task.Delay((int)Math.Min(endTime - currentTime, tickTime))
                            .Wait();

                        currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        // Progress is the elapsed fraction capped at 1: after 2000 of 4000 ms it
                        // is 0.5.
                        runContext.Post(obj =>
                        {
                            var elapsedTime = (double)(currentTime - startTime);
                            var totalTime = (double)(endTime - startTime);

                            Progress = Math.Min(elapsedTime / totalTime, 1);
                        }, null);
                    }

                    // Posted after the loop, so Ended is queued behind the progress updates; a run
                    // that was canceled keeps its Canceled status.
                    runContext.Post(obj =>
                    {
                        if (!IsCanceled)
                        {
                            Status = SensorDetectorStatus.Ended;
                        }
                    }, null);
                });

                // Unsubscribing before the release keeps late samples from reaching Track.
                Board.Peripheral.StreamReceived -= OnBoardStream;

                requested = false;
                await Board.ReleaseStreamAsync(BoardStreamType.LinearAcceleration);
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
                    _ = Board.ReleaseStreamAsync(BoardStreamType.LinearAcceleration);
                }
            }
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            Status = SensorDetectorStatus.Canceled;
        }

        /// <summary>
        /// Initializes instance of <see cref="AccelAxisDetector"/> class.
        /// </summary>
        public AccelAxisDetector(BoardItem board)
        {
            Board = board;
            runContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Returns true if task is canceled
        /// </summary>
        private bool IsCanceled => Status == SensorDetectorStatus.Canceled;

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.LinearAcceleration)
            {
                var data = e as BoardFloatVectorEventArgs;
                Track(data.Value);
            }
        }

        private void Track(Vector3f acceleration)
        {
            Vector3f currentAcceleration;

            if (ExpectedDirection.HasValue)
            {
                Vector3f expectedDir = ExpectedDirection.Value;
                // The dot product of the two unit vectors is the cosine of the angle between them.
                float componentValue = Vector3f.Dot(acceleration.Normalized(), expectedDir.Normalized());
                // Negative cosines are clamped to zero, so a sample pointing away from the axis
                // counts as no acceleration. For a sample of (0,2,0) and a direction of (1,1,0),
                // the cosine is about 0.707 and the kept vector is about (0,1.414,0).
                currentAcceleration = acceleration * Math.Max(componentValue, 0);
            }
            else
            {
                currentAcceleration = acceleration;
            }

            // Only a strictly longer vector replaces the stored one, so the first sample is always
            // kept.
            if (!detectedAcceleration.HasValue || currentAcceleration.Length > detectedAcceleration.Value.Length)
            {
                detectedAcceleration = currentAcceleration;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
