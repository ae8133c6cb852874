/*
 * Tests NotifiableRegister through delegates built by Register, plus GetKnownException. The
 * register reads and writes through those delegates and reports its name to a notify callback. The
 * tests check that it changes Value and notifies only when the input or output succeeds, and that
 * WriteIfChangedAsync skips values equal to the current one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Tatto;
using QuateDex.Base.Tatto.Tools;
using Xunit;

namespace DradeTra.Tests.Base
{
    public class PeripheralTests
    {
        /// <summary>
        /// Names passed to the register's notify callback, checked per test; xUnit makes a new
        /// instance for each test, so the lists start empty.
        /// </summary>
        private readonly List<string> notified = new List<string>();
        /// <summary>
        /// Values that reach the default writer, in write order.
        /// </summary>
        private readonly List<KeyTrigger> written = new List<KeyTrigger>();

        /// <summary>
        /// Starts at KeyTrigger.Empty; with no writer given, writes go into written, and only tests
        /// that pass a reader call ReadAsync.
        /// </summary>
        private NotifiableRegister<KeyTrigger> Register(Func<Task<KeyTrigger>> reader = null, Func<KeyTrigger, Task> writer = null)
        {
            return new NotifiableRegister<KeyTrigger>(
                KeyTrigger.Empty,
                "Trigger",
                () => reader(),
                value => writer != null ? writer(value) : Task.Run(() => written.Add(value)),
                name => notified.Add(name));
        }

        /// <summary>
        /// Differs from KeyTrigger.Empty only in its first key.
        /// </summary>
        private static KeyTrigger Trigger(short key)
        {
            var trigger = KeyTrigger.Empty;
            trigger.Keys[0] = key;
            return trigger;
        }

        [Fact]
        public async Task NotifiableRegister_ReadsWritesAndNotifies()
        {
            var register = Register(reader: () => Task.FromResult(Trigger(4)));

            await register.ReadAsync();
            Assert.Equal(Trigger(4), register.Value);
            await register.WriteAsync(Trigger(5));

            Assert.Equal(Trigger(5), register.Value);
            Assert.Equal(new[] { Trigger(5) }, written);
            // One notification for the read and one for the write, both under the name Trigger.
            Assert.Equal(new[] { "Trigger", "Trigger" }, notified);
        }

        [Fact]
        public async Task NotifiableRegister_FailedIoKeepsValueAndStaysSilent()
        {
            // Both delegates throw before returning a task, and the error must still reach the
            // caller as a BoardException.
            var register = Register(reader: () => throw new BoardException("read"), writer: x => throw new BoardException("write"));

            await Assert.ThrowsAsync<BoardException>(() => register.ReadAsync());
            await Assert.ThrowsAsync<BoardException>(() => register.WriteAsync(Trigger(5)));

            Assert.Equal(KeyTrigger.Empty, register.Value);
            Assert.Empty(notified);
        }

        [Fact]
        public async Task WriteIfChanged_WritesOnlyADifferentValue()
        {
            var register = Register();

            // The first call matches the initial Empty value and the third repeats the second, so
            // only one write reaches the writer.
            await register.WriteIfChangedAsync(KeyTrigger.Empty);
            await register.WriteIfChangedAsync(Trigger(6));
            await register.WriteIfChangedAsync(Trigger(6));

            Assert.Equal(new[] { Trigger(6) }, written);
            Assert.Equal(Trigger(6), register.Value);
        }

        [Fact]
        public void GetKnownException_WrapsTattoDomainOnly()
        {
            // The two exceptions differ only in where Domain appears among the constructor
            // arguments; only the first is wrapped, as a TattoException with the original as inner
            // exception.
            var tatto = new DomainException(5, BoardExceptionExtensions.Domain, "too hot");
            var other = new DomainException(BoardExceptionExtensions.Domain, 2, "other");

            var known = Assert.IsType<TattoException>(tatto.GetKnownException());

            Assert.Equal("too hot", known.Message);
            Assert.Same(tatto, known.InnerException);
            Assert.Same(other, other.GetKnownException());
        }
    }
}
