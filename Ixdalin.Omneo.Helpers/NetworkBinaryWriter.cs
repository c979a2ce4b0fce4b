/*
 * Writes big-endian integers into a caller-supplied byte array of fixed size. Each 16-, 32- and
 * 64-bit Write fills a stack buffer most-significant byte first and passes it to BinaryWriter's
 * span Write. Other overloads keep BinaryWriter's own format.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Writes network-byte-order (big-endian) binary data into a byte array.
    /// </summary>
    public class NetworkBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// Initializes a new instance of the NetworkBinaryWriter class.
        /// </summary>
        /// <param name="buffer">The byte array to write to.</param>
        public NetworkBinaryWriter(byte[] buffer)
            : base(new MemoryStream(buffer, true))
        {
        }

        public override void Write(short value)
        {
            Span<byte> data = stackalloc byte[sizeof(short)];
            BinaryPrimitives.WriteInt16BigEndian(data, value);
            // Span<byte> converts to ReadOnlySpan<byte>, which selects BinaryWriter's span
            // overload rather than one of these overrides.
            Write(data);
        }

        public override void Write(ushort value)
        {
            Span<byte> data = stackalloc byte[sizeof(ushort)];
            BinaryPrimitives.WriteUInt16BigEndian(data, value);
            Write(data);
        }

        public override void Write(int value)
        {
            // Write(0x01020304) stores 01 02 03 04. An int literal such as Write(5) picks this
            // overload and writes four bytes, so a single byte must be passed as a byte.
            Span<byte> data = stackalloc byte[sizeof(int)];
            BinaryPrimitives.WriteInt32BigEndian(data, value);
            Write(data);
        }

        public override void Write(uint value)
        {
            Span<byte> data = stackalloc byte[sizeof(uint)];
            BinaryPrimitives.WriteUInt32BigEndian(data, value);
            Write(data);
        }

        public override void Write(long value)
        {
            Span<byte> data = stackalloc byte[sizeof(long)];
            BinaryPrimitives.WriteInt64BigEndian(data, value);
            Write(data);
        }

        public override void Write(ulong value)
        {
            Span<byte> data = stackalloc byte[sizeof(ulong)];
            BinaryPrimitives.WriteUInt64BigEndian(data, value);
            Write(data);
        }
    }
}
