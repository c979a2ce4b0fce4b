/*
 * Describes who raised a diagnostic event and decodes those records from a BinaryReader.
 * DiagEvent.Unmarshal gets each originator from OpenInterfaceClassMarshaller.GetMessage and casts
 * it to EventOriginator. Each subclass's Unmarshal calls base.Unmarshal first and then reads its
 * own fields in a fixed order, and Size follows the same layout.
 */
using System;
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// Adds no fields. DiagEvent casts to this type with "as", so a message of any other type gives
    /// a null originator.
    /// </summary>
    public class EventOriginator : OpenInterfaceClassMarshaller
    {
    }

    [ClassIdAttribute(0x00477002)]
    public class NoEventOriginator : EventOriginator
    {
    }

    [ClassIdAttribute(0x00477003)]
    public class UnitEventOriginator : EventOriginator
    {

        private string m_sUnitName;
        private uint m_uSerialNumber;
        private TOIUnitType m_unitType;

        public string UnitName { get { return m_sUnitName; } }

        public uint SerialNumber { get { return m_uSerialNumber; } }

        public TOIUnitType UnitType { get { return m_unitType; } }
        public override int Size
        {
            get
            {
                int superSize = base.Size;

                // Two length-prefixed strings' worth of 4-byte fields is wrong here: the 3 * 4
                // covers the name's length prefix, the serial number and the unit type, plus one
                // byte per name character. For example, the name "AB" gives base + 14.
                return superSize + 3 * 4 + m_sUnitName.Length;
            }
        }
        public override void Unmarshal(BinaryReader r)
        {
            if (r == null)
            {
                throw new ArgumentNullException("r");
            }
            // Base fields come first on the wire, so this call must stay before the reads below.
            base.Unmarshal(r);

            m_sUnitName = ReadPrefixedChars(r);

            m_uSerialNumber = r.ReadUInt32();

            m_unitType = (TOIUnitType)r.ReadUInt32();
        }

        private static string ReadPrefixedChars(BinaryReader r)
        {
            int length = r.ReadInt32();
            Stream stream = r.BaseStream;
            // The check runs only on seekable streams and compares a character count with the
            // bytes left. A length of 0 returns an empty string.
            if (length > 0 && stream.CanSeek && length > stream.Length - stream.Position)
            {
                throw new EndOfStreamException();
            }
            return new string(r.ReadChars(length));
        }

    }

    [ClassIdAttribute(0x00477004)]
    public class OpenInterfaceEventOriginator : EventOriginator
    {
        private string m_sTcpIpDeviceName;
        private uint m_uIpAddress;
        private UInt16 m_uPortNumber;
        private string m_sUserName;

        public string TcpIpDeviceName { get { return m_sTcpIpDeviceName; } }

        public uint IpAddress { get { return m_uIpAddress; } }

        public UInt16 PortNumber { get { return m_uPortNumber; } }

        public string Username { get { return m_sUserName; } }
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // The 3 * 4 covers both string length prefixes and the IP address, and 2 is the
                // port. For example, device "X" and user "ab" give base + 17.
                return superSize + 3 * 4 + 2 + m_sTcpIpDeviceName.Length + m_sUserName.Length ;
            }
        }
        public override void Unmarshal(BinaryReader r)
        {
            if (r == null)
            {
                throw new ArgumentNullException("r");
            }
            base.Unmarshal(r);
            m_sTcpIpDeviceName = ReadPrefixedChars(r);

            m_uIpAddress = r.ReadUInt32();

            // The port takes two bytes, so the username's length prefix follows directly.
            m_uPortNumber = r.ReadUInt16();

            m_sUserName = ReadPrefixedChars(r);
        }

        private static string ReadPrefixedChars(BinaryReader r)
        {
            int length = r.ReadInt32();
            Stream stream = r.BaseStream;
            if (length > 0 && stream.CanSeek && length > stream.Length - stream.Position)
            {
                throw new EndOfStreamException();
            }
            return new string(r.ReadChars(length));
        }
    }
}
