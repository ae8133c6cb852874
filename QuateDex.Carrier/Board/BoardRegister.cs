/*
 * Wraps one board register of type T in read and write operations that go out as BoardStream
 * requests. Each call first checks register availability and that the stream provider returns a
 * stream. Reads use request name 6 and writes use request name 7, and both start the payload with
 * the two-byte register id. The IBoardCoder converts between T and the payload bytes. After a
 * successful exchange the cached Value is updated and the notifier is called with the property
 * name.
 */
using System;
using System.Threading.Tasks;
using QuateDex.BLE;
using QuateDex.Base.Board;
using QuateDex.Base.Peripheral;
using QuateDex.Base.Core;


namespace QuateDex.Carrier.Board
{
    internal sealed class BoardRegister<T>: IWritableRegister<T>, IReadableRegister<T>
	{
		private readonly string propertyName;
		private readonly ushort registerName;
		private readonly PropertyNotifier propertyNotifier;
		private readonly StreamProvider streamProvider;
		private readonly IBoardCoder<T> boardCoder;
		private readonly IBoardAvailability availability;
		
		public T Value { get; private set; }
		
		private readonly ILogger logger = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// value seeds Value until the first read or write. The four collaborators are required and
		/// throw ArgumentNullException when null, while propertyName is stored as given.
		/// </summary>
		public BoardRegister(T value, ushort registerName, string propertyName, PropertyNotifier propertyNotifier, StreamProvider streamProvider, IBoardCoder<T> boardCoder, IBoardAvailability availability)
		{
			Value = value;
			this.propertyName = propertyName;
			this.registerName = registerName;
			this.propertyNotifier = propertyNotifier ?? throw new ArgumentNullException(nameof(propertyNotifier));
			this.streamProvider = streamProvider ?? throw new ArgumentNullException(nameof(streamProvider));
			this.boardCoder = boardCoder ?? throw new ArgumentNullException(nameof(boardCoder));
			this.availability = availability ?? throw new ArgumentNullException(nameof(availability));
		}
		
		public async Task ReadAsync()
		{
			if (!availability.IsAvailable)
			{
				throw new BoardException("Firmware does not support this register");
			}
			
			// The provider is asked on every call, so each call uses whatever stream is current.
			// Null means no connection.
			var stream = streamProvider();
			if (stream == null)
			{
				throw new BoardException("Board is not connected");
			}
			
			var requestBytes = BitConverter.GetBytes(registerName);
			var responseBytes = await stream.SendRequestAsync(6, requestBytes);
			//first 2 bytes of response contains register name
			if (responseBytes.Length < 2)
			{
				var message = string.Format("Expected {0} bytes for register '{1}', but received {2} bytes", 2, registerName, responseBytes.Length);
                logger.Error(message);
				throw new BoardException(message);
			}
			
			// Strips the echoed register id. A 6-byte response leaves 4 bytes for the coder, and a
			// 2-byte response passes an empty array.
			var dataBytes = responseBytes.SubArray(2, responseBytes.Length - 2);
			Value = boardCoder.Decode(dataBytes);

            logger.Info(string.Format("Read register {0} ({1}): {2}", propertyName, registerName, Value));

			propertyNotifier(propertyName);
		}
		
		public async Task WriteAsync(T value)
		{
			if (!availability.IsAvailable)
			{
				throw new BoardException("Firmware does not support this register");
			}
			
			var stream = streamProvider();
			if (stream == null)
			{
				throw new BoardException("Board is not connected");
			}
			
			var encodedBytes = boardCoder.Encode(value);
			// Layout is the register id in BitConverter byte order followed by the encoded value,
			// so a 4-byte encoding gives a 6-byte request.
			var requestBytes = new byte[2 + encodedBytes.Length];
			
			//first 2 bytes should contain register name
			Array.Copy(BitConverter.GetBytes(registerName), 0, requestBytes, 0, 2);
			//data bytes can follow immediately
			Array.Copy(encodedBytes, 0, requestBytes, 2, encodedBytes.Length);
			
			var responseBytes = await stream.SendRequestAsync(7, requestBytes);
			//response shoul not contain data;
			if (responseBytes.Length != 0)
			{
				var message = string.Format("Expected {0} bytes for register '{1}', but received {2} bytes", 0, registerName, responseBytes.Length);
                logger.Error(message);
				throw new BoardException(message);
			}

            // Set only after the board acknowledges with an empty response, so a failed write
            // leaves the cached value unchanged.
            Value = value;

            logger.Info(string.Format("Wrote register {0} ({1}): {2}", propertyName, registerName, Value));

            propertyNotifier(propertyName);
		}
		
		public delegate void PropertyNotifier(string propertyName);
		
		public delegate BoardStream StreamProvider();
	}
}
