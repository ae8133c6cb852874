/*
 * Runs the three sensor detectors against the suite's mock boards and checks what they find and
 * how they end. Detectors are built under a fresh SynchronizationContext and started one at a
 * time. After each start the test polls the board's stream timeslot register until that detector's
 * write shows. The detectors then either run to the end or are cancelled in the same order. Each
 * streaming test finishes by waiting until the board has given back its linear acceleration, tared
 * quaternion and sensors state streams, so later tests in the collection find a quiet board.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using DradeTra.Model.SensorDetectors;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// Joining the Suite collection makes these tests run one after another with the other suite
    /// tests, which also use slot 0.
    /// </summary>
    [Collection("Suite")]
    public class DetectorTests
    {
        private readonly SuiteFixture fx;

        public DetectorTests(SuiteFixture fx)
        {
            this.fx = fx;
        }

        // The detectors post progress to the context they are made on, as on a host's UI thread.
        private static (AccelAxisDetector, MotionAxisDetector, SensorForceDetector) Make(BoardItem board, long forceTime)
        {
            // The caller's context is saved and put back once the detectors exist, so the test
            // thread is left as it was.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The expected direction (-1, -1, -1) is what the first test compares the detected
            // acceleration against, by requiring a positive dot product.
            var made = (new AccelAxisDetector(board) { ExpectedDirection = new Vector3f(-1, -1, -1) },
                new MotionAxisDetector(board, board.GetMouseMotionLinkAxes()), new SensorForceDetector(board, forceTime));
            SynchronizationContext.SetSynchronizationContext(previous);
            return made;
        }

        // Waits until the detectors gave their streams back and the board's layout writes are done.
        private static async Task Released(BoardItem board)
        {
            var layout = board.Peripheral.StreamTimeslots;
            // The register is read again on each poll. The condition needs all three streams gone
            // and the three timeslot counts adding up to zero, within 3000 ms.
            await SuiteFixture.Until(() => !board.HasStream(BoardStreamType.LinearAcceleration)
                && !board.HasStream(BoardStreamType.TaredQuaternion) && !board.HasStream(BoardStreamType.SensorsState)
                && layout.Value.LinearAcceleration + layout.Value.TaredQuaternion + layout.Value.SensorsState == 0, 3000);
            // The fixed 200 ms pause comes after the condition holds. It lets a register write
            // still under way finish before the next test uses the board.
            await Task.Delay(200);
        }

        // Started one by one: the mock board's register keeps whichever write ends last.
        private static async Task StartOneByOne(AccelAxisDetector accel, MotionAxisDetector motion, SensorForceDetector force, IWritableRegister<StreamTimeslots> layout)
        {
            // Each Start is followed by a wait for that detector's own slot to turn positive. The
            // next write therefore begins only after the previous one has landed.
            accel.Start();
            await SuiteFixture.Until(() => layout.Value.LinearAcceleration > 0);
            motion.Start();
            await SuiteFixture.Until(() => layout.Value.TaredQuaternion > 0);
            force.Start();
            await SuiteFixture.Until(() => layout.Value.SensorsState > 0);
        }

        [Fact]
        public async Task Detectors_find_values_in_board_streams()
        {
            // Slot 0 is made Working first; a fresh mock board is paired if it holds none.
            var board = await fx.Working(0);
            var (accel, motion, force) = Make(board, 3000);
            var layout = board.Peripheral.StreamTimeslots;

            await StartOneByOne(accel, motion, force, layout);
            // All three detectors get up to 15 s to reach Ended.
            await SuiteFixture.Until(() => new[] { accel.Status, motion.Status, force.Status }.All(s => s == SensorDetectorStatus.Ended), 15000);

            var acceleration = Assert.IsType<Vector3f>(accel.DetectedValue);
            // Length above 0.5 and a positive dot product with (-1, -1, -1) mean the acceleration
            // lies on the expected side.
            Assert.True(acceleration.Length > 0.5f && acceleration.Dot(new Vector3f(-1, -1, -1)) > 0);
            Assert.Equal(1.0, accel.Progress, 3);
            var axis = Assert.IsType<MotionAxis>(motion.DetectedValue);
            // The found axis must be one of the candidates taken from the board's mouse motion
            // link.
            Assert.Contains(axis.Title, motion.Axes.Select(a => a.Title));
            Assert.True(force.IsDetected);
            Assert.Equal(BoardDescriptor.SensorsCount, force.DetectedMinValue.Length);
            // The min and max arrays are compared sensor by sensor, with each min at most its max.
            Assert.All(Enumerable.Range(0, BoardDescriptor.SensorsCount), i => Assert.True(force.DetectedMinValue[i] <= force.DetectedMaxValue[i]));
            await Released(board);
        }

        [Fact]
        public async Task Detectors_can_be_cancelled()
        {
            var board = await fx.Working(0);
            // The force time here is 8000, not the 3000 used where the detectors run to the end.
            var (accel, motion, force) = Make(board, 8000);
            var layout = board.Peripheral.StreamTimeslots;

            await StartOneByOne(accel, motion, force, layout);
            // Cancels run in start order. The test waits for each slot to drop to zero before the
            // next cancel, and the last one is covered by Released.
            accel.Cancel();
            await SuiteFixture.Until(() => layout.Value.LinearAcceleration == 0, 3000);
            motion.Cancel();
            await SuiteFixture.Until(() => layout.Value.TaredQuaternion == 0, 3000);
            force.Cancel();

            await Released(board);
            // Statuses are checked only after the streams are released.
            Assert.All(new[] { accel.Status, motion.Status, force.Status }, s => Assert.Equal(SensorDetectorStatus.Canceled, s));
        }

        /// <summary>
        /// The test is synchronous: Canceled must already hold when each Start returns, with no
        /// polling.
        /// </summary>
        [Fact]
        public void Detectors_that_fail_to_start_end_canceled()
        {
            // A slot with no board: the run fails once the stream is requested.
            var board = new BoardItem(BoardBodyPosition.LeftSensor);
            var (accel, motion, force) = Make(board, 3000);

            accel.Start();
            motion.Start();
            force.Start();

            Assert.All(new[] { accel.Status, motion.Status, force.Status }, s => Assert.Equal(SensorDetectorStatus.Canceled, s));
        }
    }
}
