/*
 * Checks the axis sets that a BoardItem gives for each plate orientation and body position, and
 * the projection math of MotionAxis and InputAxis in each AxisMode. Board builds an item with a
 * chosen orientation. Turn builds the rotation quaternion that the projection tests feed in. The
 * last test matches MotionLink against mouse axes with an inversion flag. The tests join the
 * "Suite" collection and take its SuiteFixture, which is built before they run.
 */
using System;
using System.Linq;
using DradeTra.Model.Entities;
using DradeTra.Model.SensorAxes;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Tools;
using Xunit;

namespace DradeTra.Tests.Model
{
    [Collection("Suite")]
    public class AxisTests
    {
        private static readonly float halfPi = (float)Math.PI / 2;

        private static BoardItem Board(PlateOrientation orientation, BoardBodyPosition position = BoardBodyPosition.RightGlove)
        {
            var board = new BoardItem(position);
            // UserInfo is replaced with the chosen orientation while the constructor's
            // SensorAssembly is kept.
            board.UserInfo = new BoardUserInfo(position, orientation, board.UserInfo.SensorAssembly);
            return board;
        }

        /// <summary>
        /// This is a unit quaternion for a turn of angle radians about a unit axis, with W last;
        /// for example X by π/2 gives (0.7071, 0, 0, 0.7071).
        /// </summary>
        private static Quaternionf Turn(Vector3f axis, float angle)
        {
            var s = (float)Math.Sin(angle / 2);
            return new Quaternionf(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2));
        }

        public AxisTests(SuiteFixture fx)
        {
        }

        [Fact]
        public void Accel_axes_follow_the_plate_orientation()
        {
            var ceil = Board(PlateOrientation.RalbeRelCeil).GetAccelAxes();
            var wall = Board(PlateOrientation.RalbeRelWall).GetAccelAxes();

            Assert.Equal(new[] { "Up/Down", "Left/Right", "Forward/Backward" }, ceil.Select(a => a.Title));
            Assert.Equal((new Vector3f(0, 1, 0), new Vector3f(1, 0, 0)), (ceil[0].RealAxis, wall[0].RealAxis));
            // Ceil's first axis is +Y, yet a Y component of -2.5 projects to positive 2.5.
            Assert.Equal(2.5f, ceil[0].ProjectValue(new Vector3f(0.4f, -2.5f, 0.3f)), 5);
        }

        [Fact]
        public void Mouse_and_joystick_axes_per_orientation()
        {
            var mouse = Board(PlateOrientation.RalbeRelWall).GetMouseMotionLinkAxes();
            Assert.Equal(new[] { "Pitch", "Yaw", "Roll" }, mouse.Select(a => a.Title));
            Assert.Equal(new[] { AxisMode.Projection, AxisMode.Circular, AxisMode.Euler }, mouse.Select(a => a.Mode));
            // On the wall plate, Pitch and Yaw share the Y line with opposite signs and Roll lies
            // on +Z.
            Assert.Equal(new[] { new Vector3f(0, 1, 0), new Vector3f(0, -1, 0), new Vector3f(0, 0, 1) }, mouse.Select(a => a.RealAxis));
            Assert.EndsWith("verticalPitch.mp4", mouse[0].MediaUri.AbsolutePath);

            var ceil = Board(PlateOrientation.RalbeRelCeil).GetJoystickMotionLinkAxes();
            var wall = Board(PlateOrientation.RalbeRelWall, BoardBodyPosition.LeftGlove).GetJoystickMotionLinkAxes();
            Assert.All(ceil.Concat(wall), a => Assert.Equal(AxisMode.Euler, a.Mode));
            // A right glove on the ceiling and a left glove on the wall give the same joystick
            // axes; only their media differ.
            Assert.Equal(ceil.Select(a => a.RealAxis), wall.Select(a => a.RealAxis));
            Assert.EndsWith("horizontalYaw.mp4", ceil[1].MediaUri.AbsolutePath);
            Assert.EndsWith("verticalYaw.mp4", wall[1].MediaUri.AbsolutePath);
        }

        [Fact]
        public void Motion_axis_projects_in_each_mode()
        {
            var planar = new MotionAxis { Mode = AxisMode.Projection, RealAxis = new Vector3f(0, 1, 0) };
            Assert.Equal(0f, planar.ProjectValue(Quaternionf.Identity), 5);
            // Planar: a quarter turn about X moves the result for the +Y axis from 0 to -1.
            Assert.Equal(-1f, planar.ProjectValue(Turn(new Vector3f(1, 0, 0), halfPi)), 5);

            var circular = new MotionAxis { Mode = AxisMode.Circular, RealAxis = new Vector3f(0, 1, 0) };
            Assert.Equal(0f, circular.ProjectValue(Quaternionf.Identity), 5);
            // Circular: a quarter turn about the axis itself gives 0.5.
            Assert.Equal(0.5f, circular.ProjectValue(Turn(new Vector3f(0, 1, 0), halfPi)), 5);

            var euler = new MotionAxis { Mode = AxisMode.Euler, RealAxis = new Vector3f(-1, 0, 0) };
            // Euler: an eighth turn about +X read on the -X axis gives -0.25.
            Assert.Equal(-0.25f, euler.ProjectValue(Turn(new Vector3f(1, 0, 0), halfPi / 2)), 5);
            var loose = new MotionAxis { Mode = AxisMode.Euler, RealAxis = new Vector3f(0.7f, 0.7f, 0) };
            // An axis that is not on a single base direction, such as (0.7, 0.7, 0), gives exactly
            // 0.
            Assert.Equal(0f, loose.ProjectValue(Turn(new Vector3f(1, 0, 0), halfPi)));

            // Twist is not a motion axis mode and is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new MotionAxis { Mode = AxisMode.Twist }.ProjectValue(Quaternionf.Identity));
        }

        [Fact]
        public void Input_axis_projects_values_and_triggers()
        {
            var ceil = Board(PlateOrientation.RalbeRelCeil).GetInputAxes();
            // All three ceiling input axes use Twist and have no offset.
            Assert.All(ceil, a => Assert.Equal((AxisMode.Twist, 0f), (a.Mode, a.Offset)));
            Assert.Equal(new Vector3f(0, -1, 0), ceil[1].RealAxis);
            Assert.EndsWith("horizontalPitch.mp4", ceil[0].MediaUri.AbsolutePath);
            var roll = Board(PlateOrientation.RalbeRelWall, BoardBodyPosition.LeftSensor).GetInputAxes()[2];
            Assert.Equal((AxisMode.Twist, -halfPi), (roll.Mode, roll.Offset));
            var trigger = new KeyTrigger { MinValue = 10, MaxValue = 30 };
            roll.ProjectTrigger(ref trigger);
            // The offset of -π/2 moves the trigger limits by -90, so 10..30 becomes -80..-60; the
            // unprojection restores them to within 4 decimals.
            Assert.Equal((-80f, -60f), (trigger.MinValue, trigger.MaxValue));
            roll.UnprojectTrigger(ref trigger);
            Assert.Equal(10f, trigger.MinValue, 4);
            Assert.Equal(30f, trigger.MaxValue, 4);

            // The roll axis is -Z. The twist angle keeps the sign of the turn about it, is wrapped into
            // [-π, π] before the offset is added, and is the same for both quaternions of one pose.
            Assert.Equal(new Vector3f(0, 0, -1), roll.RealAxis);
            // A quarter turn about +Z is -π/2 about -Z; adding the offset of -π/2 gives -π.
            Assert.Equal(-2 * halfPi, roll.ProjectValue(Turn(new Vector3f(0, 0, 1), halfPi)), 4);
            // A turn of 3π/2 about +Z is -3π/2 about -Z, wrapped to π/2, and the offset brings it
            // to 0; -π/2 about +Z also gives π/2 before the offset.
            Assert.Equal(0f, roll.ProjectValue(Turn(new Vector3f(0, 0, 1), 3 * halfPi)), 4);
            Assert.Equal(0f, roll.ProjectValue(Turn(new Vector3f(0, 0, 1), -halfPi)), 4);
            var euler = new InputAxis { Mode = AxisMode.Euler, RealAxis = new Vector3f(0, 0, 1), Offset = 1 };
            // Euler input on +Z: a quarter turn gives π/2 plus the offset of 1.
            Assert.Equal(1 + halfPi, euler.ProjectValue(Turn(new Vector3f(0, 0, 1), halfPi)), 4);
            // Circular is not an input axis mode and is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new InputAxis { Mode = AxisMode.Circular }.ProjectValue(Quaternionf.Identity));
        }

        [Fact]
        public void Fitting_axis_is_found_with_its_inversion_and_links_update()
        {
            var axes = Board(PlateOrientation.RalbeRelCeil).GetMouseMotionLinkAxes();
            var link = MotionLink.Empty;
            // The true passed here comes back as the inversion flag of the match below.
            link.Update(axes[1], true);
            Assert.Equal(new Vector3f(0, 1, 0), link.RealAxis);
            Assert.Equal(AxisMode.Circular, link.AxisMode);

            // The search returns a nullable pair of the matching axis and whether it is inverted.
            var found = axes.GetFittingInversionMotionAxis(link);
            Assert.Equal((axes[1].Title, true), (found.Value.Item1.Title, found.Value.Item2));
            link.Update(axes[0]);
            found = axes.GetFittingInversionMotionAxis(link);
            Assert.Equal((axes[0].Title, false), (found.Value.Item1.Title, found.Value.Item2));
            link.RealAxis = new Vector3f(1, 0, 0);
            // A link on +X matches no mouse axis of the ceiling plate, so the result is null.
            Assert.Null(axes.GetFittingInversionMotionAxis(link));
        }
    }
}
