using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using DradeTra.Model.Entities;
using QuateDex.Base.Board;

namespace DradeTra.Tests.VM
{
    /// <summary>
    /// One thread running posted work in order, with itself as SynchronizationContext, as a host's UI
    /// thread does. Exceptions thrown by posted work are kept in Errors.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        public static readonly UiThread Instance = new UiThread();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        private UiThread()
        {
            var thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    try { work(); }
                    catch (Exception e) { Errors.Enqueue(e); }
                }
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return 0; });

        /// <summary>
        /// Runs the function on the UI thread after everything posted before it, and returns its result.
        /// </summary>
        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error);
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        /// <summary>
        /// Raises the board item's Stream event as its peripheral's samples do.
        /// </summary>
        public static void RaiseStream(BoardItem board, BoardStreamEventArgs e)
        {
            var handler = (BoardStreamEventHandler)typeof(BoardItem)
                .GetField(nameof(BoardItem.Stream), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board);
            handler?.Invoke(board, e);
        }

        /// <summary>
        /// Takes a handler off an event when the test ends, so a model left behind does not act on a
        /// shared board.
        /// </summary>
        public static void Detach(object source, string eventName, object target, string handlerName)
        {
            var ev = source.GetType().GetEvent(eventName);
            var method = target.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.NonPublic);
            ev.RemoveEventHandler(source, Delegate.CreateDelegate(ev.EventHandlerType, target, method));
        }
    }
}
