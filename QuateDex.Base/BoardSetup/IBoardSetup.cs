/*
 * Per-board configuration grouping user info, IMU settings, emulation modes and each input setup,
 * plus a collection type holding several boards.
 */
using System.Collections.Generic;
using QuateDex.Base.Board;
using QuateDex.Base.Tools;

namespace QuateDex.Base.BoardSetup
{
    public interface IBoardSetup
    {
        IBoardUserInfo UserInfo { get; set; }
        ImuConfig ImuConfig { get; set; }
        EmulationModes EmulationModes { get; set; }

        IMouseSetup MouseSetup { get; set; }
        IJoystickSetup JoystickSetup { get; set; }
        IFingerSetup FingerSetup { get; set; }
        IAccelSetup AccelSetup { get; set; }
        IInputAxisSetup InputAxisSetup { get; set; }
        IBarometerSetup BarometerSetup { get; set; }
    }

    /// <summary>
    /// Exposes the boards only as a read-only collection; Synchronize is the one other member
    /// declared here.
    /// </summary>
    public interface IBoardsSetup
    {
        void Synchronize();
        IReadOnlyCollection<IBoardSetup> Boards { get; }
    }
}
