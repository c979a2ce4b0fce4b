/*
 * Reads strings in TFTP form: bytes up to a zero terminator, which is consumed but not returned.
 */
using System.Text;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    public class TftpBinaryReader : NetworkBinaryReader
    {
        public TftpBinaryReader(byte[] buffer)
            : base(buffer)
        {
        }

        public override string ReadString()
        {
            // The whole buffer length is an upper bound on any string inside it, so the builder
            // does not need to grow.
            StringBuilder stringBuilder = new StringBuilder((int)BaseStream.Length);
            bool reading = true;

            while (reading)
            {
                byte nextByte = ReadByte();
                if (nextByte != 0)
                {
                    // Each byte becomes the char with the same code, so ASCII text written by
                    // TftpBinaryWriter reads back unchanged.
                    stringBuilder.Append((char)nextByte);
                }
                else
                {
                    reading = false;
                }
            }

            return stringBuilder.ToString();
        }
    }
}
