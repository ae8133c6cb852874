using System.Threading.Tasks;

namespace QuateDex.Base.Peripheral
{
    /// <summary>
    /// Class representing device's property.
    /// </summary>
    /// <typeparam name="T">Property value type.</typeparam>
    public sealed class NotifiableRegister<T>: IWritableRegister<T>
	{
        /// <summary>
        /// Notify about register value are changed.
        /// </summary>
        /// <param name="name">Register name.</param>
        public delegate void Notifier(string name);

        /// <summary>
        /// Method of reading value from device.
        /// </summary>
        /// <returns>Reading value.</returns>
        public delegate Task<T> Reader();

        /// <summary>
        /// Method of writing value to device.
        /// </summary>
        /// <param name="value">Value to write.</param>
        /// <returns></returns>
        public delegate Task Writer(T value);

        /// <summary>
        /// Register name handed to the notifier after every read and write.
        /// </summary>
        readonly string name;
		readonly Reader reader;
		readonly Writer writer;
		readonly Notifier notifier;

        /// <summary>
        /// Last reading value.
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// Read value from device and notify about changes.
        /// </summary>
        public async Task ReadAsync()
		{
			// Value changes only after the reader completes. If the reader throws, Value stays as
			// it was and no notification is sent.
			Value = await reader();
			notifier(name);
		}

        /// <summary>
        /// Wrie value to device and notify about changes.
        /// </summary>
        public async Task WriteAsync(T value)
		{
			// Write first, cache after: a failed write keeps the old Value and sends no
			// notification. A successful write notifies even when the value did not change.
			await writer(value);
			Value = value;
			notifier(name);
		}
        
        /// <summary>
        /// The initial Value is cached without any read or notification.
        /// </summary>
        public NotifiableRegister(T value, string name, Reader reader, Writer writer, Notifier notifier)
		{
			Value = value;
			this.name = name;
			this.reader = reader;
			this.writer = writer;
			this.notifier = notifier;
		}
    }
}
