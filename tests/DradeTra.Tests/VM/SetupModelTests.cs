/*
 * Tests the setup models against the fixture's working board. The joystick and acceleration models
 * edit a setup that reaches the slot only on Commit; acceleration detection runs one at a time and
 * can be cancelled; finger calibration steps through its prompts as the detector's progress moves.
 * Tests that edit the slot restore the saved setup in finally, and the acceleration tests also
 * detach the model's board handlers there, so a leftover model stops reacting to later samples on
 * the same board.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorDetectors;
using DradeTra.Tests.Model;
using DradeTra.VM.Base;
using QuateDex.Base.Board;
using QuateDex.Base.BoardSetup;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.VM
{
    /// <summary>
    /// Sharing the "Suite" collection keeps these tests from running in parallel with other classes
    /// on the same fixture.
    /// </summary>
    [Collection("Suite")]
    public class SetupModelTests
    {
        private static readonly UiThread Ui = UiThread.Instance;
        private readonly SuiteFixture fx;

        public SetupModelTests(SuiteFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public async Task Joystick_setup_edits_a_copy_that_Commit_writes_to_the_slot()
        {
            var board = await fx.Working(0);
            // The slot's joystick setup is saved and restored in finally.
            var saved = board.JoystickSetup;
            var model = new JoystickSetupModel<string>(board, Images.Instance);
            try
            {
                Assert.Equal(new[] { "Pitch", "Yaw", "Roll" }, model.Axes.Select(x => x.Title));
                Assert.Equal(new[] { EnclosureFactory.JoystickAxes, EnclosureFactory.GamepadAxes }, model.EnclosureProviders);
                Assert.Equal("IconJoystick:0,0,0,255", model.JoystickIcon);
                // The links are copied, one factor is raised, and the array is assigned back; the
                // slot must still equal the saved setup until Commit.
                var links = model.MotionSetup.AxisMotionLinks.ToArray();
                links[0].Factor += 1;
                model.MotionSetup.AxisMotionLinks = links;
                Assert.True(board.JoystickSetup.Equals(saved));

                model.Commit();

                // Commit writes the edited setup onto the slot and marks the slot's setup as
                // changed.
                Assert.True(board.JoystickSetup.Equals(model.MotionSetup));
                Assert.True(board.IsSetupChanged);
            }
            finally
            {
                board.JoystickSetup = saved;
            }
        }

        [Fact]
        public async Task Accel_setup_edits_the_chosen_axis_and_role_shows_live_value_and_commits()
        {
            var board = await fx.Working(0);
            var saved = board.AccelSetup;
            // Built inside Ui.Run, like the other models.
            var model = Ui.Run(() => new AccelSetupModel(board));
            try
            {
                var links = model.Setup.TriggerLinks;
                // Each axis gets a positive and a negative link, and every trigger the fixed maximum.
                Assert.Equal(model.Axes[1].RealAxis, links[2].RealAxis);
                Assert.Equal(model.Axes[1].RealAxis * -1f, links[3].RealAxis);
                Assert.All(links.Take(6), x => Assert.Equal((32f, 32f), (x.PrimaryTrigger.MaxValue, x.SecondaryTrigger.MaxValue)));

                // Choosing axis 1 and the second trigger type points the model's KeyTrigger at
                // that axis's secondary trigger.
                model.Axis = model.Axes[1];
                model.TriggerType = model.TriggerTypes[1];
                // KeyTrigger is read, changed and assigned back; only the assignment writes it
                // into the setup.
                var trigger = model.KeyTrigger;
                trigger.MinValue = 2;
                trigger.IsEnabled = true;
                model.KeyTrigger = trigger;

                links = model.Setup.TriggerLinks;
                // Both of axis 1's links take the secondary change and become enabled, while other
                // axes and the primary trigger keep their values.
                Assert.All(new[] { links[2], links[3] }, x => Assert.Equal((2f, true, true), (x.SecondaryTrigger.MinValue, x.SecondaryTrigger.IsEnabled, x.IsEnabled)));
                Assert.All(new[] { links[0], links[1], links[4] }, x => Assert.NotEqual(2f, x.SecondaryTrigger.MinValue));
                Assert.NotEqual(2f, links[2].PrimaryTrigger.MinValue);
                Assert.Equal("Secondary", model.TriggerType.Name);
                // The slot keeps its old setup until Commit.
                Assert.False(board.AccelSetup.Equals(model.Setup));
                model.Commit();
                Assert.True(board.AccelSetup.Equals(model.Setup));

                // Left/Right is X on a ceiling plate and Y on a wall plate: 2.5 along it either way.
                UiThread.RaiseStream(board, new BoardFloatVectorEventArgs(BoardStreamType.CalibratedMagnetism, new Vector3f(1, 0, 0)));
                UiThread.RaiseStream(board, new BoardFloatVectorEventArgs(BoardStreamType.LinearAcceleration, new Vector3f(2.5f, 2.5f, 0.3f)));
                // With these readings the live value is 2500, within two decimals, and its
                // normalised value is 0.5.
                Assert.Equal(2500f, Ui.Run(() => model.LiveValue), 2);
                Assert.Equal(0.5, model.LiveNormalizedValue, 5);
            }
            finally
            {
                // The model's private handlers are removed from the shared board before its setup
                // is restored.
                UiThread.Detach(board, nameof(BoardItem.DataRequested), model, "Board_DataRequested");
                UiThread.Detach(board, nameof(BoardItem.Stream), model, "Board_Stream");
                board.AccelSetup = saved;
            }
        }

        [Fact]
        public async Task Accel_detection_runs_one_at_a_time_cancels_and_ends_with_the_threshold()
        {
            var board = await fx.Working(0);
            var saved = board.AccelSetup;
            var model = Ui.Run(() => new AccelSetupModel(board));
            try
            {
                AccelDetectionStatus? status = null;
                // The first detection starts and reports its status through the callback.
                Ui.Run(() => model.Detect(x => status = x));
                // A second Detect while one runs throws InvalidOperationException, which Ui.Run
                // wraps in TargetInvocationException.
                var second = Assert.Throws<TargetInvocationException>(() => Ui.Run(() => model.Detect(null)));
                Assert.IsType<InvalidOperationException>(second.InnerException);
                // Cancelling reports Canceled to the first run's callback.
                Ui.Run(() => model.CancelDetection());
                Assert.Equal(AccelDetectionStatus.Canceled, status);

                status = null;
                Ui.Run(() => model.Detect(x => status = x));
                // The second run is left to finish; the wait allows up to 10000 ms.
                await SuiteFixture.Until(() => status != null, 10000);

                // Mock samples are unit vectors, so the detected magnitude is 1.
                Assert.Equal(AccelDetectionStatus.Ended, status);
                // The detected threshold becomes the KeyTrigger's MinValue, within three decimals.
                Assert.Equal(1f, Ui.Run(() => model.KeyTrigger.MinValue), 3);
                // Progress is back at 0 after the run.
                Assert.Equal(0, model.DetectionProgress);
                // Once detection ends, the acceleration stream is stopped.
                await SuiteFixture.Until(() => !board.HasStream(BoardStreamType.LinearAcceleration));
            }
            finally
            {
                UiThread.Detach(board, nameof(BoardItem.DataRequested), model, "Board_DataRequested");
                UiThread.Detach(board, nameof(BoardItem.Stream), model, "Board_Stream");
                board.AccelSetup = saved;
            }
        }

        /// <summary>
        /// Moves the detector's progress as its own ticks do.
        /// </summary>
        private static void Progress(SensorForceDetector detector, double value)
        {
            // Reflection sets Progress and then calls the non-public NotifyPropertyChanged, so
            // listeners see the new value as they would after a real tick.
            typeof(SensorForceDetector).GetProperty(nameof(SensorForceDetector.Progress)).SetValue(detector, value);
            typeof(SensorForceDetector).GetMethod("NotifyPropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(detector, new object[] { nameof(SensorForceDetector.Progress) });
        }

        [Fact]
        public async Task Finger_calibration_shows_each_stage_as_progress_moves_and_cancels()
        {
            var board = await fx.Working(0);
            // The type flags combine Thumb and Index, which the prompts name together; with
            // pressure and bending both chosen, the prompts run press, unpress, bend, unbend as
            // progress moves through 0, 0.3, 0.6 and 1.0.
            var type = ExternalSensor.ThumbPressure.ToCalibrationType() | ExternalSensor.IndexBending.ToCalibrationType();
            var sensor = ExternalSensor.RingPressure.ToCalibrationSensor() | ExternalSensor.RingBending.ToCalibrationSensor();
            var model = Ui.Run(() => new FingerCalibrationModel<string>(board, type, sensor, Images.Instance));
            const string auto = "\n\rSensor will be calibrated automatically.";

            Assert.Equal(("Please press your Thumb Index Fingertip." + auto, "ThumbBendingFingerCalibration"), (model.Message, model.Image));
            Progress(model.Detector, 0.3);
            Assert.Equal(("Please unpress your Thumb Index Fingertip." + auto, "PalmIdleFingerCalibration"), (model.Message, model.Image));
            Progress(model.Detector, 0.6);
            Assert.Equal(("Please bend your Thumb Index Finger." + auto, "ThumbBendingFingerCalibration"), (model.Message, model.Image));
            Progress(model.Detector, 1.0);
            Assert.Equal("Please unbend your Thumb Index Finger." + auto, model.Message);

            // Bending alone starts at the bend prompt, and All names the Fingers with the palm
            // image.
            var live = Ui.Run(() => new FingerCalibrationModel<string>(board, FingerCalibrationType.All, FingerCalibrationSensor.Bending, Images.Instance));
            Assert.Equal(("Please bend your Fingers." + auto, "PalmBendingFingerCalibration"), (live.Message, live.Image));
            // Started on the UI thread; once progress moves, cancelling must end in Canceled and
            // stop the sensors stream.
            Ui.Run(() => live.Detector.Start());
            await SuiteFixture.Until(() => live.Progress > 0);
            Ui.Run(() => live.Cancel());
            await SuiteFixture.Until(() => live.Detector.Status == SensorDetectorStatus.Canceled && !board.HasStream(BoardStreamType.SensorsState));
        }

        [Fact]
        public void Finger_sensors_map_to_calibration_type_and_sensor()
        {
            var pressure = new FingerSensor(100, ExternalSensorType.Pressure, FingerPlace.Ring);
            var bending = new FingerSensor(101, ExternalSensorType.Bending, FingerPlace.Ring);

            // A ring place maps to the Ringer type, and the sensor type picks pressure or bending.
            Assert.Equal(FingerCalibrationType.Ringer, pressure.ToCalibrationType());
            Assert.Equal("Ringer", FingerCalibrationType.Ringer.GetString());
            Assert.Equal(FingerCalibrationSensor.Pressure, pressure.ToCalibrationSensor());
            Assert.Equal(FingerCalibrationSensor.Bending, bending.ToCalibrationSensor());
        }
    }
}
