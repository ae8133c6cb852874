/*
 * Specializes the generic motion setup view model for joystick setups. The constructor hands the
 * base the board, a JoystickSetup built from the board's current one, the board's joystick motion
 * link axes, and joystick plus gamepad axis providers. Commit writes MotionSetup back to
 * Board.JoystickSetup.
 */
namespace DradeTra.VM.Base
{
    using DradeTra.Model.Entities;
    using QuateDex.Base.BoardSetup;
    using QuateDex.Base.Tools;
    using static Model.SensorAxes.JoystickMotionAxisExtensions;

    public class JoystickSetupModel<ImageSourceType> : MotionSetupModel<ImageSourceType, JoystickSetup>
    {
        public ImageSourceType JoystickIcon => ImageFetcher.GetImage(ImageName.IconJoystick, Rgba.Black);

        public override void Commit()
        {
            Board.JoystickSetup = MotionSetup;
        }

        public JoystickSetupModel(BoardItem board, IImageFetcher<ImageSourceType> imageFetcher)
            : base(
                board,
                new JoystickSetup(board.JoystickSetup),
                board.GetJoystickMotionLinkAxes(),
                new IEnclosureProvider[] { EnclosureFactory.JoystickAxes, EnclosureFactory.GamepadAxes },
                imageFetcher)
        {
        }
    }
}
