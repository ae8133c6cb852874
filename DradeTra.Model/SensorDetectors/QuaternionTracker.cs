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
    /// Base class for tasks that define axis based on quaternions
    /// </summary>
    public abstract class QuaternionTracker : IBaseAxisDetector, INotifyPropertyChanged
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly SynchronizationContext runContext;
        /// <summary>
        /// The window is 5000 ms, with progress ticks of at most 64 ms.
        /// </summary>
        private readonly long measureTime = 5000;
        private readonly long tickTime = 64;

        /// <summary>
        /// Gets previous quaternion
        /// </summary>
        public Quaternionf? PreviousQuaternion { get; private set; }

        /// <summary>
        /// Get current quaternion
        /// </summary>
        public Quaternionf? CurrentQuaternion { get; private set; }

        /// <summary>
        /// Gets detecting start time
        /// </summary>
        public long StartTime { get; private set; }

        /// <summary>
        /// Gets time quaternion arrived
        /// </summary>
        /// <remarks>Arrival time is calculated by tracking algorithm, not BLE device</remarks>
        public long PreviousTime { get; private set; }

        /// <summary>
        /// Gets time quaternion arrived
        /// </summary>
        /// <remarks>Arrival time is calculated by tracking algorithm, not BLE device</remarks>
        public long CurrentTime { get; private set; }

        /// <summary>
        /// Gets board that will estimate
        /// </summary>
        public BoardItem Board { get; private set; }

        /// <summary>
        /// Gets task progress value
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Gets task status
        /// </summary>
        public SensorDetectorStatus Status { get; private set; }

        /// <summary>
        /// Gets value detected at time
        /// </summary>
        public object DetectedValue { get; protected set; }

        /// <summary>
        /// Property notifier
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets boolean value indicating whether detect is canceled
        /// </summary>
        protected bool IsCanceled => Status == SensorDetectorStatus.Canceled;

        /// <summary>
        /// Initializes a new instance of <see cref="QuaternionTracker"/> class.
        /// </summary>
        /// <param name="board"></param>
        protected QuaternionTracker(BoardItem board)
        {
            Board = board;
            runContext = SynchronizationContext.Current;
        }

        /// <inheritdoc/>
        public async void Start()
        {
            var requested = false;
            try
            {
                Status = SensorDetectorStatus.Progress;

                // Set before the stream is requested, so time spent waiting for the stream counts
                // against the 5000 ms window.
                StartTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                Progress = 0d;
                // Status and Progress are plain auto-properties, so their changes are announced by
                // hand.
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("Progress");

                requested = true;
                await Board.RequestStreamAsync(BoardStreamType.TaredQuaternion);
                Board.Peripheral.StreamReceived += OnBoardStream;

                // Copied so the loop keeps this run's start even if StartTime is set again.
                long calibrationStartTime = StartTime;
                await Task.Run(() =>
                {
                    long endTime = calibrationStartTime + measureTime;
                    long currentTime = calibrationStartTime;
                    while (currentTime < endTime && !IsCanceled)
                    {
                        Task.Delay((int)Math.Min(endTime - currentTime, tickTime))
                            .Wait();

                        currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                        runContext.Post(
                            obj =>
                            {
                                var elapsedTime = (double)(currentTime - calibrationStartTime);
                                var totalTime = (double)(endTime - calibrationStartTime);
                                Progress = Math.Min(elapsedTime / totalTime, 1);
                                NotifyPropertyChanged("Progress");
                            }, null);
                    }

                    runContext.Post(
                    obj =>
                    {
                        if (!IsCanceled)
                        {
                            Status = SensorDetectorStatus.Ended;
                        }

                        // Finished runs on the captured context whether or not the run was
                        // canceled. Derived classes that should skip work on cancel must check
                        // IsCanceled. Status is announced afterwards, so listeners that see Ended
                        // can already read the finished DetectedValue.
                        Finished();
                        NotifyPropertyChanged("Status");
                    }, null);
                });

                Board.Peripheral.StreamReceived -= OnBoardStream;

                requested = false;
                await Board.ReleaseStreamAsync(BoardStreamType.TaredQuaternion);
            }
            catch (Exception e)
            {
                logger.Error("Exception while calibration " + e.Message);
                // A failed run ends as canceled and gives back the stream it asked for.
                if (Status == SensorDetectorStatus.Progress)
                {
                    Status = SensorDetectorStatus.Canceled;
                    NotifyPropertyChanged("Status");
                }
                if (requested)
                {
                    if (Board.Peripheral != null)
                        Board.Peripheral.StreamReceived -= OnBoardStream;
                    _ = Board.ReleaseStreamAsync(BoardStreamType.TaredQuaternion);
                }
            }
        }

        /// <summary>
        /// This is the main tracking method. It is called every time a quaternion comes from the board. Implement tracking in derived class.
        /// </summary>
        virtual protected void Track()
        {
            // Implement in deriving class
        }

        /// <summary>
        /// This is called when detection is stopped and values are considered ready. Implement some kind of normalization.
        /// </summary>
        virtual protected void Finished()
        {
            // Implement in deriving class
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            // An ended run stays Ended. No notification is raised here, so listeners only learn of
            // the cancel from the final post when the loop stops.
            if (Status != SensorDetectorStatus.Ended)
            {
                Status = SensorDetectorStatus.Canceled;
            }
        }

        private void OnBoardStream(object sender, BoardStreamEventArgs e)
        {
            if (e.StreamType == BoardStreamType.TaredQuaternion)
            {
                var data = e as BoardQuaternionEventArgs;
                Track(data.Value);
            }
        }

        /// <summary>
        /// Called on whichever thread raises StreamReceived. The time recorded is the arrival time
        /// on this side.
        /// </summary>
        private void Track(Quaternionf quaternion)
        {
            var currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

            CurrentTime = currentTime;
            CurrentQuaternion = quaternion;

            // During Track(), Current holds this sample and Previous the one before it. On the
            // first sample Previous is null and PreviousTime is 0.
            Track();

            PreviousTime = currentTime;
            PreviousQuaternion = quaternion;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
