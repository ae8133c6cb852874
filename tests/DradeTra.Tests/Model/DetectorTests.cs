using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using DradeTra.Model.SensorDetectors;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public class DetectorTests
    {
        private readonly SuiteFixture fx;

        public DetectorTests(SuiteFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// The detectors post progress to the context they are made on, as a host's UI thread has.
        /// </summary>
        private static (AccelAxisDetector, MotionAxisDetector, SensorForceDetector) Make(BoardItem board, long forceTime)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                return (new AccelAxisDetector(board) { ExpectedDirection = new Vector3f(-1, -1, -1) },
                    new MotionAxisDetector(board, board.GetMouseMotionLinkAxes()),
                    new SensorForceDetector(board, forceTime));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public async Task Detectors_find_values_in_board_streams()
        {
            var board = await fx.Working(0);
            var (accel, motion, force) = Make(board, 4000);

            accel.Start();
            motion.Start();
            force.Start();
            await SuiteFixture.Until(() => new[] { accel.Status, motion.Status, force.Status }.All(s => s == SensorDetectorStatus.Ended), 15000);

            var acceleration = Assert.IsType<Vector3f>(accel.DetectedValue);
            Assert.True(acceleration.Length > 0.5f && acceleration.Dot(new Vector3f(-1, -1, -1)) > 0);
            Assert.Equal(1.0, accel.Progress, 3);
            var axis = Assert.IsType<MotionAxis>(motion.DetectedValue);
            Assert.Contains(axis.Title, motion.Axes.Select(a => a.Title));
            Assert.True(force.IsDetected);
            Assert.Equal(BoardDescriptor.SensorsCount, force.DetectedMinValue.Length);
            Assert.All(Enumerable.Range(0, BoardDescriptor.SensorsCount), i => Assert.True(force.DetectedMinValue[i] <= force.DetectedMaxValue[i]));
            await SuiteFixture.Until(() => !board.HasStream(BoardStreamType.LinearAcceleration)
                && !board.HasStream(BoardStreamType.TaredQuaternion) && !board.HasStream(BoardStreamType.SensorsState));
        }

        [Fact]
        public async Task Detectors_can_be_cancelled()
        {
            var board = await fx.Working(0);
            var (accel, motion, force) = Make(board, 8000);

            accel.Start();
            motion.Start();
            force.Start();
            await SuiteFixture.Until(() => board.HasStream(BoardStreamType.LinearAcceleration)
                && board.HasStream(BoardStreamType.TaredQuaternion) && board.HasStream(BoardStreamType.SensorsState));
            accel.Cancel();
            motion.Cancel();
            force.Cancel();

            await SuiteFixture.Until(() => !board.HasStream(BoardStreamType.LinearAcceleration)
                && !board.HasStream(BoardStreamType.TaredQuaternion) && !board.HasStream(BoardStreamType.SensorsState), 3000);
            await Task.Delay(100);
            Assert.All(new[] { accel.Status, motion.Status, force.Status }, s => Assert.Equal(SensorDetectorStatus.Canceled, s));
        }
    }
}
