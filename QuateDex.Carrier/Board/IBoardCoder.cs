/*
 * Converts register values between raw board bytes and typed values, with one coder per kind of
 * value. Several coders only decode and throw NotSupportedException on Encode, so their registers
 * can only be read. The key trigger coder reads a firmware version register on each call, and only
 * from a set version on does it add or expect a trailing repeat delay, so its byte layout depends
 * on the board's firmware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateDex.Base.Board;
using QuateDex.Base.Core;
using System.Collections;
using QuateDex.Base.Peripheral;

namespace QuateDex.Carrier.Board
{
    internal interface IBoardCoder<T>
    {
        T Decode(byte[] bytes);

        byte[] Encode(T value);
    }

    sealed class BinaryCoder<T> : IBoardCoder<T>
    {
        public delegate void Preencoding(T value);

        /// <summary>
        /// Optional hook run on the value just before it is encoded; null means no hook runs.
        /// </summary>
        readonly Preencoding preencoding;

        public T Decode(byte[] bytes)
        {
            return bytes.DecodeStruct<T>();
        }

        public byte[] Encode(T value)
        {
            preencoding?.Invoke(value);
            return value.EncodeStruct();
        }

        public BinaryCoder(Preencoding preencoding)
        {
            this.preencoding = preencoding;
        }

        public BinaryCoder()
            : this(null)
        {
        }
    }

    sealed class BoolCoder : IBoardCoder<Boolean>
    {
        /// <summary>
        /// Only the first byte counts: any nonzero value is true, and an empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public Boolean Decode(byte[] bytes) => bytes[0] != 0;

        public byte[] Encode(bool value) => new[] { (value ? (byte)1 : (byte)0) };
    }

    sealed class ASCIICoder : IBoardCoder<string>
    {
        public string Decode(byte[] bytes)
        {
            return ASCIIEncoding.ASCII.GetString(bytes.TrimBytes());
        }

        public byte[] Encode(string value)
        {
            throw new NotSupportedException();
        }
    }

    sealed class PasstroughCoder : IBoardCoder<byte[]>
    {
        public delegate void Preencoding(byte[] value);

        readonly Preencoding preencoding;

        /// <summary>
        /// Returns the same array instance in both directions; only Encode runs the optional hook
        /// first.
        /// </summary>
        public byte[] Decode(byte[] bytes) => bytes;

        public byte[] Encode(byte[] value)
        {
            preencoding?.Invoke(value);

            return value;
        }

        public PasstroughCoder(Preencoding preencoding)
        {
            this.preencoding = preencoding;
        }

        public PasstroughCoder()
            : this(null)
        {
        }
    }

    sealed class SensorsStreamCoder : IBoardCoder<float[]>
    {
        public float[] Decode(byte[] bytes)
        {
            // Ten 12-bit fields are packed into two 64-bit halves, so the input must hold at least
            // 16 bytes, since the last field ends at bit 124.
            const int SensorsCount = 10;
            const int SensorBits = 12;

            float UnpackSensor(uint value)
            {
                // Zero maps to 0, and any other raw value v maps to exp((v - 1) / 256); for
                // example, 1 gives 1.0 and 257 gives e, about 2.718.
                if (value < 1)
                    return 0.0f;

                return (float)Math.Exp(((double)value - 1.0) / 256.0);
            }

            var values = new float[SensorsCount];

            // BitArray numbers bits from the least significant bit of the first byte upward, which
            // fixes the bit order the offsets below rely on.
            var arr = new BitArray(bytes);

            values[0] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 0, SensorBits));
            values[1] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 12, SensorBits));
            values[2] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 24, SensorBits));
            values[3] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 36, SensorBits));
            values[4] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 48, SensorBits));
            // Each 64-bit half holds five 12-bit sensors, so the second half starts at bit 64.
            values[5] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 64, SensorBits));
            values[6] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 76, SensorBits));
            values[7] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 88, SensorBits));
            values[8] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 100, SensorBits));
            values[9] = UnpackSensor(Utils.ExtractUInt32Bits(arr, 112, SensorBits));

            return values;
        }

        public byte[] Encode(float[] values)
        {
            throw new NotSupportedException();
        }
    }

    sealed class FirmwareVersionCoder : IBoardCoder<FirmwareVersion>
    {
        public FirmwareVersion Decode(byte[] bytes)
        {
            var s = ASCIIEncoding.ASCII.GetString(bytes.TrimBytes());

            return new FirmwareVersion(s);
        }

        public byte[] Encode(FirmwareVersion value)
        {
            throw new NotSupportedException();
        }
    }

    sealed class KeyTriggerCoder : IBoardCoder<KeyTrigger>
    {
        readonly static FirmwareVersion repeatDelayFirmwareVersion = new FirmwareVersion(181);

        readonly IReadableRegister<FirmwareVersion> firmwareVersion;

        public KeyTrigger Decode(byte[] bytes)
        {
            // Fixed layout: the flag is at byte 0, the target at 1 and the limit at 2, the min and
            // max floats start at 3 and 7, and the key region starts at byte 11.
            var isEnabled = BitConverter.ToBoolean(bytes, 0);
            var target = (KeyTarget)bytes[1];
            var limit = bytes[2];
            var min = BitConverter.ToSingle(bytes, 3);
            var max = BitConverter.ToSingle(bytes, 7);
            var keys = bytes.ConvertBuffers<byte, short>(11, 12);
            var repeatDelay = 0d;

            // The repeat delay double starts at byte 23, right after the key region, and is read
            // only for firmware at or above the unlock version; for older boards it stays 0.
            if (firmwareVersion.Value.CompareTo(repeatDelayFirmwareVersion) >= 0)
                repeatDelay = BitConverter.ToDouble(bytes, 23);

            return new KeyTrigger
            {
                IsEnabled = isEnabled,
                Target = target,
                Limit = limit,
                MinValue = min,
                MaxValue = max,
                Keys = keys,
                RepeatDelay = repeatDelay
            };
        }

        /// <summary>
        /// Writes the fields in the same order Decode reads them: a 1-byte bool, two single bytes,
        /// two 4-byte floats, then the keys.
        /// </summary>
        public byte[] Encode(KeyTrigger value)
        {
            var bytes = new List<byte>();

            bytes.AddRange(BitConverter.GetBytes(value.IsEnabled));
            bytes.Add((byte)value.Target);
            bytes.Add(value.Limit);
            bytes.AddRange(BitConverter.GetBytes(value.MinValue));
            bytes.AddRange(BitConverter.GetBytes(value.MaxValue));
            bytes.AddRange(value.Keys.ConvertBuffers<short, byte>());

            // Uses the same version check as Decode, so an encoded trigger decodes back only while
            // the register reports the same version.
            if (firmwareVersion.Value.CompareTo(repeatDelayFirmwareVersion) >= 0)
                bytes.AddRange(BitConverter.GetBytes(value.RepeatDelay));

            return bytes.ToArray();
        }

        public KeyTriggerCoder(IReadableRegister<FirmwareVersion> firmwareVersion)
        {
            this.firmwareVersion = firmwareVersion;
        }
    }
}
