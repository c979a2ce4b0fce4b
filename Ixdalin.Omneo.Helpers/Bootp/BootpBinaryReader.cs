using System;
using System.Text;

namespace Ixdalin.Omneo.Helpers.Bootp
{
    /// <summary>
    /// Reads BOOTP-specific network-byte-order binary data from a byte array.
    /// </summary>
    public class BootpBinaryReader : NetworkBinaryReader
    {
        /// <summary>
        /// Initializes a new instance of the BootpBinaryReader class.
        /// </summary>
        /// <param name="buffer">The byte array to read from.</param>
        public BootpBinaryReader(byte[] buffer)
            : base(buffer)
        {
        }

        /// <summary>
        /// Not supported - use ReadString(int maxLength) instead.
        /// </summary>
        /// <returns>String</returns>
        public override string ReadString()
        {
            throw new NotImplementedException("Use ReadString(int maxLength) instead");
        }

        /// <summary>
        /// Reads a null-terminated string with a maximum length from the buffer. Null is returned when the
        /// field starts with a null byte. The read position in the buffer will be advanced by maxLength characters.
        /// </summary>
        /// <param name="maxLength">The maximum length of the string to be read in (including the terminating null byte)</param>
        /// <returns>The string</returns>
        public string ReadString(int maxLength)
        {
            StringBuilder builder = new StringBuilder(maxLength);

            // Read bytes until we get a null terminator, or we have reached the end of the maximum string length.
            bool readingString = true;
            // Counts every byte consumed, including the terminator, so the skip below leaves the
            // position exactly maxLength bytes on. For example, maxLength 64 with "abc" then a
            // null byte gives a counter of 4 and skips 60.
            int byteCounter = 0;
            while (readingString && (byteCounter < maxLength))
            {
                byte currentByte = ReadByte();
                if (currentByte != 0)
                {
                    // Each byte becomes one char with the same code value; no text encoding is
                    // applied.
                    builder.Append((char)currentByte);
                }
                else
                {
                    readingString = false;
                }
                ++byteCounter;
            }
            // Move the read position to the end of the field if we haven't found a null byte yet
            ReadBytes(maxLength - byteCounter);

            // An empty field and a zero maxLength both give null, so callers cannot tell an empty
            // string from an absent one.
            if (builder.Length == 0)
            {
                return null;
            }
            else
            {
                return builder.ToString();
            }
        }
    }
}
