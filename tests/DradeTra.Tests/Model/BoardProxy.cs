/*
 * Wraps a BoardPeripheralMock behind a DispatchProxy implementing IBoardPeripheral, so tests can
 * see which board commands ran and can fake the firmware version. Invoke queues the name of every
 * method ending in "Async" and answers the FirmwareVersion getter from Firmware when it is set.
 * Every other call goes by reflection to Target, with a synchronous throw rethrown as its inner
 * exception.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using QuateDex.Base.Board;
using QuateDex.Base.Board.Mock;

namespace DradeTra.Tests.Model
{
    /// <summary>
    /// A mock board seen through a proxy that records the board commands called on it and can
    /// report another firmware version.
    /// </summary>
    public class BoardProxy : DispatchProxy
    {
        public BoardPeripheralMock Target;
        public FirmwareVersion? Firmware;
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        public static IBoardPeripheral Create(string name, FirmwareVersion? firmware = null)
        {
            var board = DispatchProxy.Create<IBoardPeripheral, BoardProxy>();
            var proxy = (BoardProxy)(object)board;
            proxy.Target = new BoardPeripheralMock(name);
            proxy.Firmware = firmware;
            return board;
        }

        public static BoardProxy Of(IBoardPeripheral board) => (BoardProxy)(object)board;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Only names ending in "Async" are queued, so property getters and events leave Calls
            // untouched.
            if (method.Name.EndsWith("Async"))
                Calls.Enqueue(method.Name);
            // When Firmware is null, the getter falls through to the mock's own version.
            if (method.Name == "get_FirmwareVersion" && Firmware.HasValue)
                return Firmware.Value;
            try
            {
                return method.Invoke(Target, args);
            }
            catch (TargetInvocationException e)
            {
                // This surfaces the real exception with its original stack instead of
                // TargetInvocationException; faults inside a returned Task do not pass through
                // here.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
