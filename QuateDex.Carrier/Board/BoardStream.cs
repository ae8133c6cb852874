/*
 * Runs a request/response protocol over two BLE characteristics. Requests are written to the
 * write-request characteristic, and replies arrive as notifications on the read-response
 * characteristic. Instances come from FromServiceAsync, which hooks notifications before any
 * request can be sent. SendRequestAsync lets one caller through at a time and sends payloads of up
 * to 18 bytes as a single part; larger payloads are split into 16-byte sequenced parts led by a
 * length and a CRC. Each outgoing part is registered under a name/id key and waits on its event,
 * which the notification handler sets once it has stored the matching reply. Cancel wakes every
 * waiting part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuateDex.BLE;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace QuateDex.Carrier.Board
{
	internal sealed class BoardStream
	{
		private static ILogger logger = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// Two-bit codes placed in the second header byte. On requests, codes 1 to 3 add a 16-bit
		/// sequence index after the two header bytes.
		/// </summary>
		private static class SequenceType
		{
			public static byte SampleRequest = 0;
			public static byte SequentialRequest = 1;
			public static byte LastPartRequest = 2;
			public static byte ReadPart = 3;
		}

		/// <summary>
		/// One outgoing frame plus its meeting point: the notification handler fills Response and
		/// sets Event, and SendRequestPartAsync waits on Event.
		/// </summary>
		private sealed class WriteRequestPart
		{
			public byte[] Data = new byte[0];

			public byte Name;
			public byte Id;

			public ushort SequenceIndex;
			public byte SequenceType;
			
			public ReadResponsePart Response;
			public AutoResetEvent Event = new AutoResetEvent(false);

			public int Key { get { return RequestKey(this.Name, this.Id); } }

			public override string ToString()
			{
				return "name: " + this.Name.ToString("X2") +
					", id: " + this.Id.ToString("X2") +
					", data size: " + this.Data.Length.ToString("X2") +
					", sequence type: " + this.SequenceType.ToString("X2") +
					", sequence index: " + this.SequenceIndex.ToString("X4") +
					", buffer: '" + BitConverter.ToString(this.Data).Replace("-", " ") + "'";
			}
		}

		/// <summary>
		/// One decoded notification frame. ErrorCode is the third header byte, which the senders
		/// read as a StatusCode.
		/// </summary>
		private sealed class ReadResponsePart
		{
			public byte[] Data = new byte[0];

			public byte Name;
			public byte Id;
			public ushort SequenceIndex;
			public byte SequenceType;
			public byte ErrorCode;

			public int Key { get { return RequestKey(this.Name, this.Id); } }

			public override string ToString()
			{
				return "name: " + this.Name.ToString("X2") +
					", id: " + this.Id.ToString("X2") +
					", data size: " + this.Data.Length.ToString("X2") +
					", error code: " + this.ErrorCode.ToString("X2") +
					", sequence type: " + this.SequenceType.ToString("X2") +
					", sequence index: " + this.SequenceIndex.ToString("X4") +
					", buffer: '" + BitConverter.ToString(this.Data).Replace("-", " ") + "'";
			}
		}

		private class ReadResponse
		{
			public byte[] Data = new byte[0];
			public byte Name;
			public byte Id;

			public byte Status;
			public int Error;
			public int Key { get { return RequestKey(Name, Id); } }
		}

		/// <summary>
		/// Compared against ErrorCode. Single parts and intermediate parts expect NoError, while
		/// the last part of a sequenced request expects AllDataReceivedOK.
		/// </summary>
		private enum StatusCode
		{
			NoError = 0,
			RunError = 1,
			InvalidState = 2,
			InvalidArgument = 3,
			HardwareError = 4,
			OverSize = 5,
			UnknownCommand = 6,
			OutOfData = 7,
			AllDataReceivedOK = 8,
			AllDataReceivedError = 9,
			RegisterIsReadOnly = 10,
			RegisterIsInvalid = 11
		}

		/// <summary>
		/// Parts awaiting a reply, keyed by RequestKey(name, id). Guarded by LockThis because the
		/// notification handler and Cancel reach it outside the semaphore.
		/// </summary>
		private Dictionary<int, WriteRequestPart> RequestParts = new Dictionary<int, WriteRequestPart>();

		/// <summary>
		/// One permit, so only one request exchange is in flight at a time.
		/// </summary>
		private readonly SemaphoreSlim semaphore;
		private byte nextIdentifier = 1;
		
		private readonly object LockThis = new object();

		/// <summary>
		/// Milliseconds a part waits for its reply.
		/// </summary>
		private const int RequestTimeout = 8000;
		
		private IService service;
		private ICharacteristic ResponseCharacteristic;
		private ICharacteristic RequestCharacteristic;
		
		public static async Task<BoardStream> FromServiceAsync(IService service)
		{
			var streamer = new BoardStream(service);
			await streamer.SetupCharacteristicsAsync();
			
			return streamer;
		}
		
		/// <summary>
		/// A payload of 18 bytes goes out as one frame, while 19 bytes already take the sequenced
		/// path.
		/// </summary>
		public async Task<byte[]> SendRequestAsync(byte name, byte[] data)
		{
			await this.semaphore.WaitAsync();
			try
			{
				if (data.Length <= 18)
				{
					return await this.SendSoleRequestAsync(name, data);
				}
				
				return await this.SendSequencedRequestAsync(name, data);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.semaphore.Release();
			}
		}
		
		private BoardStream(IService service)
		{
			this.service = service;
			this.semaphore = new SemaphoreSlim(1);
		}
		
		/// <summary>
		/// Cycles through the 2-bit id range. Starting from 1, successive calls return 2, 3, 0, 1,
		/// 2 and so on, so each id fits the 2-bit id field of the header.
		/// </summary>
		private byte NextIdentifier()
		{	
			byte identifier = 0;
			lock (LockThis)
			{
				if (this.nextIdentifier > 2)
				{
					this.nextIdentifier = 0;
				}
				else
				{
					this.nextIdentifier++;
				}
				
				identifier = this.nextIdentifier;
			}

			return identifier;
		}
		
		/// <summary>
		/// Enables notifications on the response characteristic and attaches the handler, then
		/// resolves the request characteristic. Each is looked up only while its field is still
		/// null.
		/// </summary>
		private async Task SetupCharacteristicsAsync()
		{
			if (this.ResponseCharacteristic == null)
			{
				var responseCharacteristic = this.service.GetKnownCharacteristic(BoardCharacteristicUuids.ReadResponse);
				
				await responseCharacteristic.EnableNotificationsAsync(false);
				responseCharacteristic.ValueChanged += this.ResponseCharacteristic_ValueChanged;
				
				this.ResponseCharacteristic = responseCharacteristic;
				
				logger.Debug("Wrote .Notify descriptor for " + responseCharacteristic.Uuid);
			}
			
			if (this.RequestCharacteristic == null)
			{
				this.RequestCharacteristic = this.service.GetKnownCharacteristic(BoardCharacteristicUuids.WriteRequest);
			}
		}
		
		/// <summary>
		/// Header byte 0 packs the name into a 6-bit field and the id into a 2-bit field, and byte
		/// 1 packs the data length into a 6-bit field and the sequence type into a 2-bit field.
		/// Sequenced types add a two-byte index, so a 16-byte sequenced part becomes a 20-byte
		/// frame.
		/// </summary>
		private async Task<ReadResponsePart> SendRequestPartAsync(WriteRequestPart request)
		{
			int bufferSize = 2;
			
			if (request.SequenceType == SequenceType.SequentialRequest ||
			    request.SequenceType == SequenceType.LastPartRequest ||
			    request.SequenceType == SequenceType.ReadPart)
			{
				bufferSize = 4;
			}
			var buffer = new byte[bufferSize + request.Data.Length];
			Utils.UnionBits(ref buffer[0], request.Name, 0, 6);
			Utils.UnionBits(ref buffer[0], request.Id, 6, 2);
			Utils.UnionBits(ref buffer[1], (byte)request.Data.Length, 0, 6);
			Utils.UnionBits(ref buffer[1], request.SequenceType, 6, 2);
			
			if (request.SequenceType == SequenceType.SequentialRequest ||
			    request.SequenceType == SequenceType.LastPartRequest ||
			    request.SequenceType == SequenceType.ReadPart)
			{
				Array.Copy(BitConverter.GetBytes(request.SequenceIndex), 0, buffer, 2, 2);
			}
			
			Array.Copy(request.Data, 0, buffer, bufferSize, request.Data.Length);

            logger.Debug("Request part: " + request.ToString() + " [" + Utils.BytesToHexString(buffer) + "]");

			// Registered before the write, so a reply that arrives at once is still matched.
			lock (this.LockThis)
			{
				this.RequestParts[request.Key] = request;
			}
			
			try
			{
				await RequestCharacteristic.WriteValueAsync(buffer, false);

                // The handler may already have delivered the reply during the write. Otherwise the
                // wait of up to RequestTimeout runs on a pool thread, so the caller's thread is
                // not blocked.
                if (request.Response == null)
                {
                    await Task.Run(() => {
                        request.Event.WaitOne(RequestTimeout);
                    });
                }
			}
			catch
			{
				//write may fail because device is already disconnected
			}
			
			// Removed on every path, so a late reply for this key finds no entry and is dropped.
			lock (this.LockThis)
			{
				this.RequestParts.Remove(request.Key);
			}
			
			//request will be null if connection is broken
			if (request.Response == null)
			{
				throw new BoardException("Board unreachable for sending request");
			}
			
			return request.Response;
		}
		
		/// <summary>
		/// A response header is three bytes: name and id, then length and sequence type, then the
		/// error code. Sequenced replies add a two-byte index. Frames too short for their header or
		/// data are logged and dropped, which leaves the waiter to time out.
		/// </summary>
		private void HandleIncomingResponsePart(byte[] buffer)
		{
			if (buffer.Length < 3)
			{
				logger.Debug("Response characteristic buffer + (" + buffer.Length + ") is too small)");
				return;
			}
			
			byte name = Utils.ExtractBits(buffer[0], 0, 6);
			byte id = Utils.ExtractBits(buffer[0], 6, 2);
			
			byte dataLength = Utils.ExtractBits(buffer[1], 0, 6);
			byte sequenceType = Utils.ExtractBits(buffer[1], 6, 2);
			
			byte errorCode = Utils.ExtractBits(buffer[2], 0, 8);
			
			ushort sequenceIndex = 0;
			int bufferIndex = 3;
			
			if (sequenceType == SequenceType.SequentialRequest ||
			    sequenceType == SequenceType.LastPartRequest)
			{
				if (buffer.Length < 5)
				{
					logger.Debug("Response characteristic buffer + (" + buffer.Length + ") doesn't cover sequence index fields");
					return;
				}
				
				sequenceIndex = BitConverter.ToUInt16(buffer, bufferIndex);
				bufferIndex += 2;
			}
			
			// A sequenced reply with dataLength 16, for example, needs at least 3 + 2 + 16 = 21
			// bytes.
			if (buffer.Length < bufferIndex + dataLength)
			{
				logger.Debug("Response buffer (" + buffer.Length.ToString() + ") is not covering data size (" + (bufferIndex + dataLength).ToString() + "))");
				return;
			}
			
			var dataBuffer = new byte[dataLength];
			Array.Copy(buffer, bufferIndex, dataBuffer, 0, dataLength);

			var responsePart = new ReadResponsePart() { 
				Name = name, 
				Id = id,
				SequenceIndex = sequenceIndex,
				SequenceType = sequenceType,
				ErrorCode = errorCode,
				Data = dataBuffer 
			};
			
			//find request in the dictionary and handle by giving response
			WriteRequestPart requestPart = null;
			lock (this.LockThis)
			{
				if (this.RequestParts.ContainsKey(responsePart.Key))
				{
					requestPart = this.RequestParts[responsePart.Key];
				}
			}
			
			// A reply with no registered request, such as one arriving after a timeout, is
			// ignored.
			if (requestPart != null)
			{
				logger.Debug("Response part: " + responsePart.ToString() + " [" + Utils.BytesToHexString(buffer) + "]");
				requestPart.Response = responsePart;
				requestPart.Event.Set();
			}
		}
		
		/// <summary>
		/// Sends one SampleRequest part. If the reply is itself sequenced, it keeps requesting
		/// ReadPart frames with the next index, under the same name and id, until a LastPartRequest
		/// reply arrives.
		/// </summary>
		private async Task<byte[]> SendSoleRequestAsync(byte name, byte[] data)
		{
			var requestId = this.NextIdentifier();
			var requestPart = new WriteRequestPart() { Name = name, Id = requestId, Data = data, SequenceIndex = 0, SequenceType = SequenceType.SampleRequest };
			
			var responsePart = await this.SendRequestPartAsync(requestPart);
			
			//if error code is not 'NoError', throw exception
			var status = (StatusCode)responsePart.ErrorCode;
			if (status != StatusCode.NoError)
			{
				var message = "Received inexpective status code: " + status;
                logger.Error(message);
				throw new BoardException(message);
			}
			
			//for sequenced response, receive sequenced read response
			if (responsePart.SequenceType == SequenceType.SequentialRequest ||
			    responsePart.SequenceType == SequenceType.LastPartRequest)
			{
				var responseData = new byte[0];
				ArrayExtensions.AppendArray(ref responseData, responsePart.Data);

				while (responsePart.SequenceType != SequenceType.LastPartRequest)
				{
					var newIndex = responsePart.SequenceIndex + 1;
				
					requestPart = new WriteRequestPart {
						Name = name,
						Id = requestId,
						SequenceIndex = (ushort)newIndex,
						SequenceType = SequenceType.ReadPart
					};
					
					responsePart = await this.SendRequestPartAsync(requestPart);
					
					//check for read response error
					status = (StatusCode)responsePart.ErrorCode;
					if (status != StatusCode.NoError)
					{
						var message = "Received inexpective status code: " + status;
						logger.Error(message);
						throw new BoardException(message);
					}
					
					ArrayExtensions.AppendArray(ref responseData, responsePart.Data);
				}

				//read checksum field from the middle and compare to the calculated one
				var checksum = Utils.ComputeCrc16(responseData, 4, responseData.Length - 4);
				var readChecksum = BitConverter.ToUInt16(responseData, 2); 
				if (checksum != readChecksum)
				{

					var message = "Calculated checksum " + checksum + " not equal to read one " + readChecksum;
                    logger.Error(message);
					throw new BoardException(message);
				}
				
				//access data skipping first 4 bytes
				return responseData.SubArray(4, responseData.Length - 4);
			}
			else
			{
				return responsePart.Data;
			}
		}
		
		/// <summary>
		/// Prefixes the payload with its two-byte length and its CRC16, then sends 16-byte slices
		/// in order, each awaiting an acknowledgement. Only the reply to the last slice is
		/// returned.
		/// </summary>
		private async Task<byte[]> SendSequencedRequestAsync(byte name, byte[] data)
		{
			var requestId = this.NextIdentifier();
			
			var requestBuffer = new byte[data.Length + 4];
			var checksum = Utils.ComputeCrc16(data, 0, data.Length);
			
			//first 2 bytes indicates total transfer length, next 2 - checksum of transfer
			Array.Copy(BitConverter.GetBytes((ushort)data.Length), 0, requestBuffer, 0, 2);
			Array.Copy(BitConverter.GetBytes(checksum), 0, requestBuffer, 2, 2);
			Array.Copy(data, 0, requestBuffer, 4, data.Length);
			
			var partLength = 16;
			// One more part than there are whole slices. 19 data bytes make a 23-byte buffer sent
			// as 2 parts of 16 and 7 bytes, while a 32-byte buffer gives 3 parts, the last one
			// empty.
			var partCount = requestBuffer.Length / partLength + 1;
			
			for (var partIndex = 0; partIndex < partCount; partIndex ++)
			{
				var partStart = partIndex * partLength;
				var partEnd = Math.Min((partIndex + 1) * partLength, requestBuffer.Length);
				var partBuffer = requestBuffer.SubArray(partStart, partEnd - partStart);
				
				//if it's the last packet, sent it as SequenceTypeLastPartRequest (2) and wait for response
				if (partIndex == partCount - 1)
				{
					var requestPart = new WriteRequestPart() { 
						Name = name,
						Id = requestId,
						Data = partBuffer,
						SequenceIndex = (ushort)partIndex,
						SequenceType = SequenceType.LastPartRequest
					};
					
					//wait for response
					var responsePart = await this.SendRequestPartAsync(requestPart);
					var status = (StatusCode)responsePart.ErrorCode;
					if (status != StatusCode.AllDataReceivedOK)
					{
						var message = "Expected " + StatusCode.AllDataReceivedOK + ", but received " + status;
                        logger.Error(message);
						throw new BoardException(message);
					}
					
					return responsePart.Data;
				}
				else
				{
					var requestPart = new WriteRequestPart() {
						Name = name,
						Id = requestId,
						Data = requestBuffer.SubArray(partStart, partEnd - partStart),
						SequenceIndex = (ushort)partIndex,
						SequenceType = SequenceType.SequentialRequest
					};
					
					//send part
					var responsePart = await this.SendRequestPartAsync(requestPart);
					var status = (StatusCode)responsePart.ErrorCode;
					if (status != StatusCode.NoError)
					{
						var message = "Expected " + StatusCode.NoError + ", but received " + status;
                        logger.Error(message);
						throw new BoardException(message);
					}
				}
			}
			
			return new byte[0];
		}
		
		private void ResponseCharacteristic_ValueChanged(object sender, CharacteristicValueChangedEventArgs args)
		{
			this.HandleIncomingResponsePart(args.Value);
		}

		/// <summary>
		/// Puts the id above bit 8 and the name in the low byte, so name 7 with id 3 gives 0x0307.
		/// </summary>
		private static int RequestKey(byte name, byte id)
        {
            return (id<<8)|name;
        }
        
		//BLE SDK should trigger event when device was disconnected, meanwhile thake care about cancellation explicitly
		public void Cancel()
		{
            logger.Debug("Canceling all requests");

            WriteRequestPart[] parts;
			lock (LockThis)
            {
				parts = this.RequestParts.Values.ToArray();
            }

            foreach(var part in parts)
            {
                part.Event.Set();
            }
		}
	}
}
