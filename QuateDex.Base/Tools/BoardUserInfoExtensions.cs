/*
 * Builds default user info for a body position: that position, the RalbeRelCeil orientation and
 * the position's preferred sensor assembly.
 */
using QuateDex.Base.Board;

namespace QuateDex.Base.Tools
{
    public static class BoardUserInfoExtensions
    {
        public static BoardUserInfo PreferredUserInfo(this BoardBodyPosition position)
        {
            return new BoardUserInfo(
                position,
                PlateOrientation.RalbeRelCeil,
                position.PreferredSensorAssembly()
            );
        }
    }
}
