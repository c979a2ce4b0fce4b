using System;
using System.Text;


namespace Ixdalin.Omneo.Helpers.Bootp
{
    /// <summary>
    /// Writes BOOTP-specific network-byte-order binary data
    /// </summary>
    public class BootpBinaryWriter : NetworkBinaryWriter
    {
        /// <summary>
        /// Initializes a new instance of the BootpBinaryWriter class.
        /// </summary>
        /// <param name="buffer">The byte array to write to.</param>
        public BootpBinaryWriter(byte[] buffer)
            : base(buffer)
        {
        }

        /// <summary>
        /// Not supported - Use Write(string value, int maxLength) instead.
        /// </summary>
        /// <param name="value">(Ignored)</param>
        public override void Write(string value)
        {
            throw new NotImplementedException("Use Write(string value, int maxLength) instead");
        }

        /// <summary>
        /// Writes a null-terminated string into a field of maxLength bytes. A string longer than maxLength - 1
        /// bytes is truncated. The remainder of the field is null-filled.
        /// </summary>
        /// <param name="value">The value to write. If this is null, a null-filled field will be written.</param>
        /// <param name="maxLength">The maximum length of the string to be written (must be non-zero)</param>
        public void Write(string value, int maxLength)
        {
            // At least one byte is needed for the terminator; zero would make maxLength - 1
            // negative.
            if (maxLength <= 0)
            {
                throw new ArgumentOutOfRangeException("maxLength");
            }

            int bytesWritten = 0;

            if (value != null)
            {
                // Get the Ascii bytes of the string and write them
                byte[] stringBytes = Encoding.ASCII.GetBytes(value);
                // The last byte is kept for the terminator. For example, maxLength 64 with a
                // 70-character value writes 63 bytes plus one null byte, so the field is always
                // exactly maxLength bytes. Non-ASCII characters are replaced by '?' during
                // encoding.
                bytesWritten = Math.Min(stringBytes.Length, maxLength - 1);
                Write(stringBytes, 0, bytesWritten);
            }

            // Write the remaining null-bytes
            byte[] remainingBytes = new byte[maxLength - bytesWritten];
            Array.Clear(remainingBytes, 0, remainingBytes.Length);
            Write(remainingBytes);
        }
    }
}
