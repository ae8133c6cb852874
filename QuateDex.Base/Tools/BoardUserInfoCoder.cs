/*
 * Converts IBoardUserInfo to and from a fixed 64-byte frame. The frame holds a header byte, a
 * position byte, an orientation byte, one index/tag byte pair per sensor slot with 255 for an
 * empty slot, then a trailer byte, with the rest left zero. Decode checks the length, header and
 * trailer and throws BoardUserInfoCoderException on a mismatch. DecodeOrDefault absorbs any
 * failure and falls back to the position's preferred info.
 */
using System;
using System.Collections.Generic;
using QuateDex.Base.Board;

namespace QuateDex.Base.Tools
{
    public class BoardUserInfoCoderException : Exception
    {
        public BoardUserInfoCoderException(string message) : base(message) { }
    }

    public class BoardUserInfoCoder
    {
        private const int binarySize = 64;

        private const byte header = 0x19;
        private const byte trailer = 0x20;

        public BoardUserInfoCoder() { }

        public IBoardUserInfo Decode(byte[] buffer)
        {
            if (buffer.Length != binarySize)
            {
                throw new BoardUserInfoCoderException($"Trying to create IBoardUserInfo from wrong user info size {buffer.Length}");
            }

            var i = 0;
            if (buffer[i++] != header)
            {
                throw new BoardUserInfoCoderException($"Unexpected header {header}");
            }

            // Casts do not validate, so any byte becomes an enum value, even one with no named
            // member.
            var position = (BoardBodyPosition)buffer[i++];
            var orientation = (PlateOrientation)buffer[i++];

            var indexesToTags = new Dictionary<int, int>();
            for (int j = 0; j < BoardDescriptor.SensorsCount; j++)
            {
                // The stored index byte, not the loop counter, becomes the key, so a repeated
                // index keeps the last tag seen.
                var index = (int)buffer[i++];
                var tag = buffer[i++];

                // 255 is the empty-slot marker that Encode writes, so such slots get no entry.
                if (tag != 255)
                {
                    indexesToTags[index] = tag;
                }

            }

            // If two slots carry the same tag, building the reverse tag map throws
            // ArgumentException, which DecodeOrDefault catches like any other failure.
            var sensorAssembly = new ExternalSensorAssembly(indexesToTags);

            // The trailer sits at offset 3 + 2 × SensorsCount; bytes after it are not inspected.
            if (buffer[i++] != trailer)
            {
                throw new BoardUserInfoCoderException($"Unexpected trailer {trailer}");
            }

            return new BoardUserInfo(
                position,
                orientation,
                sensorAssembly
            );
        }

        public IBoardUserInfo DecodeOrDefault(byte[] buffer, BoardBodyPosition position, out bool isResetted)
        {
            try
            {
                var userInfo = this.Decode(buffer);
                // A frame that decodes but names another position is replaced, so the result
                // always matches the requested position.
                if (userInfo.Position != position)
                {
                    isResetted = true;
                    return position.PreferredUserInfo();
                }

                isResetted = false;
                return userInfo;
            }
            catch
            {
                // Any exception ends here, including a null or wrongly sized buffer; isResetted
                // tells the caller that defaults were substituted.
                isResetted = true;
                return position.PreferredUserInfo();

            }
        }

        public byte[] Encode(IBoardUserInfo value)
        {
            // Zero-filled, so every byte after the trailer stays 0.
            var buffer = new byte[binarySize];

            var i = 0;
            buffer[i++] = header;

            buffer[i++] = (byte)value.Position;
            buffer[i++] = (byte)value.Orientation;

            for (int j = 0; j < BoardDescriptor.SensorsCount; j++)
            {
                // Slots are written in order from 0 to SensorsCount - 1, with the slot number as
                // the index byte; an assembly index outside that range is not written.
                var tag = value.SensorAssembly.TryFindTag(j);
                buffer[i++] = (byte)j;
                // Empty slots get 255, which Decode skips; registered sensor tags run from 0 to 9,
                // so they fit in a byte.
                buffer[i++] = tag.HasValue ? (byte)tag.Value : (byte)255;
            }

            buffer[i++] = trailer;

            return buffer;
        }
    }
}
