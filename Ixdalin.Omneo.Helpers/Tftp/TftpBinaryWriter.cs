/*
 * Writes strings as ASCII bytes plus a zero terminator, the form that TftpBinaryReader.ReadString
 * reads back.
 */
using System.Text;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    public class TftpBinaryWriter : NetworkBinaryWriter
    {
        public TftpBinaryWriter(byte[] buffer)
            : base(buffer)
        {
        }

        public override void Write(string value)
        {
            // TFTP strings are terminated with a 0.
            byte[] data = Encoding.ASCII.GetBytes(value);
            // One byte per character, so each string takes Length + 1 bytes, as the message Size
            // properties count.
            Write(data);
            Write((byte)0);
        }
    }
}
