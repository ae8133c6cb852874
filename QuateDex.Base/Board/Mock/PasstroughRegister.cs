/*
 * Mock register that keeps its value in memory; reads and writes each wait the shared board delay,
 * then call the notifier with the stored property name.
 */
namespace QuateDex.Base.Board.Mock
{
    using System.Threading.Tasks;
    using Peripheral;

    internal sealed class PasstroughRegister<T> : IWritableRegister<T>, IReadableRegister<T>
    {
        private readonly string propertyName;

        private readonly PropertyNotifier propertyNotifier;

        public delegate void PropertyNotifier(string propertyName);

        public T Value { get; private set; }

        public async Task ReadAsync()
        {
            await PeripheralTaskFactory.BoardDelay();
            // A read leaves Value unchanged and only raises the notification.
            this.propertyNotifier(this.propertyName);
        }

        public async Task WriteAsync(T value)
        {
            await PeripheralTaskFactory.BoardDelay();

            // Value is stored before notifying so the handler sees the new value.
            this.Value = value;
            this.propertyNotifier(this.propertyName);
        }

        public PasstroughRegister(T value, string propertyName, PropertyNotifier propertyNotifier)
        {
            this.Value = value;
            this.propertyName = propertyName;
            this.propertyNotifier = propertyNotifier;
        }
    }
}
