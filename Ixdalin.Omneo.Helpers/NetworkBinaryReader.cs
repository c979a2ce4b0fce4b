/*
 * Reads big-endian integers from a read-only byte array. Each signed and unsigned 16-, 32- and
 * 64-bit read takes exactly that many bytes and combines them most-significant byte first. All
 * other members come from BinaryReader unchanged.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Reads network-byte-order (big-endian) binary data from a byte array.
    /// </summary>
    public class NetworkBinaryReader : BinaryReader
    {
        /// <summary>
        /// Initializes a new instance of the NetworkBinaryReader class.
        /// </summary>
        /// <param name="buffer">The byte array to read from.</param>
        public NetworkBinaryReader(byte[] buffer)
            : base(new MemoryStream(buffer, false))
        {
        }

        public override short ReadInt16()
        {
            // Bytes 0x01 0x02 read as 258, and 0xFF 0xFE read as -2.
            return BinaryPrimitives.ReadInt16BigEndian(ReadBytesExactly(sizeof(short)));
        }

        public override ushort ReadUInt16()
        {
            return BinaryPrimitives.ReadUInt16BigEndian(ReadBytesExactly(sizeof(ushort)));
        }

        public override int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32BigEndian(ReadBytesExactly(sizeof(int)));
        }

        public override uint ReadUInt32()
        {
            return BinaryPrimitives.ReadUInt32BigEndian(ReadBytesExactly(sizeof(uint)));
        }

        public override long ReadInt64()
        {
            return BinaryPrimitives.ReadInt64BigEndian(ReadBytesExactly(sizeof(long)));
        }

        public override ulong ReadUInt64()
        {
            return BinaryPrimitives.ReadUInt64BigEndian(ReadBytesExactly(sizeof(ulong)));
        }

        private byte[] ReadBytesExactly(int count)
        {
            // ReadBytes returns fewer bytes instead of throwing when the stream ends, so a short
            // result becomes an EndOfStreamException. The position has still moved past the bytes
            // that were there.
            byte[] data = ReadBytes(count);
            if (data.Length < count)
            {
                throw new EndOfStreamException();
            }
            return data;
        }
    }
}
