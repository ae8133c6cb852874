/*
 * Byte-backed choice of orientation filter, Madgwick or Mahony, numbered zero and one.
 */
namespace QuateDex.Base.Board
{
    public enum ImuFilterType : byte
    {
        Madgwick = 0,
        Mahony = 1
    }
}
