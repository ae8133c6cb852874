// Stands in for the board hardware: the board firmware that answers the request frames.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QuateDex.Base.Board;
using QuateDex.Base.Core;

namespace QuateDex.Stubs.BoardDevice
{
    /// <summary>
    /// Parses request frames, keeps the registers in memory and builds the reply frames.
    /// </summary>
    internal sealed class BoardFirmwareStub
    {
        // Frame sequence types.
        private const byte SampleRequest = 0;
        private const byte SequentialRequest = 1;
        private const byte LastPartRequest = 2;
        private const byte ReadPart = 3;

        // Reply status codes.
        private const byte NoError = 0;
        private const byte InvalidArgument = 3;
        private const byte UnknownCommand = 6;
        private const byte OutOfData = 7;
        private const byte AllDataReceivedOK = 8;
        private const byte AllDataReceivedError = 9;
        private const byte RegisterIsReadOnly = 10;
        private const byte RegisterIsInvalid = 11;

        private const byte ReadRegister = 6;
        private const byte WriteRegister = 7;

        /// <summary>
        /// A 20-byte packet less the 3-byte reply header, and less 2 more for a sequence index.
        /// </summary>
        private const int MaxSoleReplyData = 17;
        private const int ReplyPartLength = 15;

        /// <summary>
        /// A key trigger with its repeat delay, as firmware 181 and later lay it out.
        /// </summary>
        private const int KeyTriggerLength = 31;

        private static readonly HashSet<byte> Commands = new HashSet<byte> { 1, 2, 3, 4, 5, 8, 9, 11, 12, 16 };
        private static readonly HashSet<ushort> KnownRegisters = new HashSet<ushort> { 1, 2, 3, 12, 13, 14, 15, 17, 20, 256, 257, 336, 337, 338, 512, 513, 1024 };
        private static readonly HashSet<ushort> ReadOnlyRegisters = new HashSet<ushort> { 12, 14, 15, 17 };

        private readonly object lockThis = new object();
        private readonly Dictionary<ushort, byte[]> registers = new Dictionary<ushort, byte[]>();
        private readonly Dictionary<int, byte[]> incoming = new Dictionary<int, byte[]>();
        private readonly Dictionary<int, byte[]> outgoing = new Dictionary<int, byte[]>();
        private readonly List<(byte Name, byte[] Data)> requests = new List<(byte Name, byte[] Data)>();
        private readonly Action<byte, byte[]> commandReceived;

        public BoardFirmwareStub(Action<byte, byte[]> commandReceived)
        {
            this.commandReceived = commandReceived;
        }

        public IReadOnlyList<(byte Name, byte[] Data)> Requests
        {
            get { lock (lockThis) { return requests.ToArray(); } }
        }

        public void SetRegister(ushort name, byte[] value)
        {
            lock (lockThis)
            {
                registers[name] = value;
            }
        }

        /// <summary>
        /// Returns the reply frame for a request frame, or null for a frame too short to answer.
        /// </summary>
        public byte[] HandleFrame(byte[] frame)
        {
            if (frame.Length < 2)
            {
                return null;
            }

            var name = Utils.ExtractBits(frame[0], 0, 6);
            var id = Utils.ExtractBits(frame[0], 6, 2);
            var length = Utils.ExtractBits(frame[1], 0, 6);
            var type = Utils.ExtractBits(frame[1], 6, 2);
            var header = type == SampleRequest ? 2 : 4;
            var key = (id << 8) | name;

            if (frame.Length < header + length)
            {
                return Packet(name, id, SampleRequest, 0, InvalidArgument, new byte[0]);
            }

            var index = header == 4 ? BitConverter.ToUInt16(frame, 2) : (ushort)0;
            var data = frame.SubArray(header, length);

            lock (lockThis)
            {
                if (type == SampleRequest)
                {
                    var reply = Process(name, data, out var status);
                    if (status != NoError || reply.Length <= MaxSoleReplyData)
                    {
                        return Packet(name, id, SampleRequest, 0, status, reply);
                    }

                    // Long replies go in parts: total length, CRC16 of the data, then the data.
                    var buffer = new byte[reply.Length + 4];
                    Array.Copy(BitConverter.GetBytes((ushort)reply.Length), 0, buffer, 0, 2);
                    Array.Copy(BitConverter.GetBytes(Utils.ComputeCrc16(reply, 0, reply.Length)), 0, buffer, 2, 2);
                    Array.Copy(reply, 0, buffer, 4, reply.Length);
                    outgoing[key] = buffer;
                    return ReplyPart(name, id, 0);
                }

                if (type == ReadPart)
                {
                    return ReplyPart(name, id, index);
                }

                // A request in parts starts again at index 0.
                if (index == 0)
                {
                    incoming[key] = new byte[0];
                }
                if (!incoming.TryGetValue(key, out var received))
                {
                    return Packet(name, id, SampleRequest, 0, OutOfData, new byte[0]);
                }
                ArrayExtensions.AppendArray(ref received, data);
                incoming[key] = received;

                if (type == SequentialRequest)
                {
                    return Packet(name, id, SampleRequest, 0, NoError, new byte[0]);
                }

                incoming.Remove(key);
                if (received.Length < 4 ||
                    BitConverter.ToUInt16(received, 0) != received.Length - 4 ||
                    BitConverter.ToUInt16(received, 2) != Utils.ComputeCrc16(received, 4, received.Length - 4))
                {
                    return Packet(name, id, SampleRequest, 0, AllDataReceivedError, new byte[0]);
                }

                var answer = Process(name, received.SubArray(4, received.Length - 4), out var answerStatus);
                return answerStatus == NoError
                    ? Packet(name, id, SampleRequest, 0, AllDataReceivedOK, answer)
                    : Packet(name, id, SampleRequest, 0, answerStatus, new byte[0]);
            }
        }

        private byte[] Process(byte name, byte[] data, out byte status)
        {
            requests.Add((name, data));
            status = NoError;

            if (name == ReadRegister || name == WriteRegister)
            {
                if (data.Length < 2 || (name == ReadRegister && data.Length != 2))
                {
                    status = InvalidArgument;
                    return new byte[0];
                }

                var register = BitConverter.ToUInt16(data, 0);
                if (!KnownRegisters.Contains(register) && (register < 4097 || register > 4880))
                {
                    status = RegisterIsInvalid;
                    return new byte[0];
                }

                if (name == ReadRegister)
                {
                    var reply = data.SubArray(0, 2);
                    ArrayExtensions.AppendArray(ref reply, registers.TryGetValue(register, out var value) ? value : Blank(register));
                    return reply;
                }

                if (ReadOnlyRegisters.Contains(register))
                {
                    status = RegisterIsReadOnly;
                    return new byte[0];
                }
                registers[register] = data.SubArray(2, data.Length - 2);
                return new byte[0];
            }

            if (!Commands.Contains(name))
            {
                status = UnknownCommand;
                return new byte[0];
            }
            commandReceived?.Invoke(name, data);
            return new byte[0];
        }

        /// <summary>
        /// What a register never written holds: zero bytes of its size.
        /// </summary>
        private static byte[] Blank(ushort register)
        {
            switch (register)
            {
                case 2: return new byte[Unsafe.SizeOf<EmulationModes>()];
                case 3: return new byte[Unsafe.SizeOf<StreamTimeslots>()];
                case 12: case 17: return new byte[sizeof(float)];
                case 13: return new byte[Unsafe.SizeOf<BoardColor>()];
                case 20: return new byte[64];
                case 336: case 337: case 338: return new byte[Unsafe.SizeOf<CalibrationConfig>()];
                case 1024: return new byte[Unsafe.SizeOf<ImuConfig>()];
            }
            if (register < 4161)
                return register < 4097 ? new byte[1] : new byte[Unsafe.SizeOf<MotionLink>()];
            if (register >= 4865 || (register - 4161) % 16 != 0)
                return new byte[KeyTriggerLength];
            if (register < 4353)
                return new byte[Unsafe.SizeOf<SensorDescriptor>()];
            return register < 4609 ? new byte[Unsafe.SizeOf<InputAxisInfo>()] : new byte[Unsafe.SizeOf<AccelAxisInfo>()];
        }

        private byte[] ReplyPart(byte name, byte id, ushort index)
        {
            var key = (id << 8) | name;
            if (!outgoing.TryGetValue(key, out var buffer) || index * ReplyPartLength >= buffer.Length)
            {
                return Packet(name, id, SampleRequest, 0, OutOfData, new byte[0]);
            }

            var start = index * ReplyPartLength;
            var count = Math.Min(ReplyPartLength, buffer.Length - start);
            var isLast = start + count == buffer.Length;
            if (isLast)
            {
                outgoing.Remove(key);
            }
            return Packet(name, id, isLast ? LastPartRequest : SequentialRequest, index, NoError, buffer.SubArray(start, count));
        }

        /// <summary>
        /// Reply header: name and id, data length and sequence type, status, then for parts the
        /// sequence index.
        /// </summary>
        private static byte[] Packet(byte name, byte id, byte sequenceType, ushort index, byte status, byte[] data)
        {
            var header = sequenceType == SequentialRequest || sequenceType == LastPartRequest ? 5 : 3;
            var packet = new byte[header + data.Length];
            Utils.UnionBits(ref packet[0], name, 0, 6);
            Utils.UnionBits(ref packet[0], id, 6, 2);
            Utils.UnionBits(ref packet[1], (byte)data.Length, 0, 6);
            Utils.UnionBits(ref packet[1], sequenceType, 6, 2);
            packet[2] = status;
            if (header == 5)
            {
                Array.Copy(BitConverter.GetBytes(index), 0, packet, 3, 2);
            }
            Array.Copy(data, 0, packet, header, data.Length);
            return packet;
        }
    }
}
