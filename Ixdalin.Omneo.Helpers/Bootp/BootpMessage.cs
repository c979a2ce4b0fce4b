/*
 * Converts BOOTP messages between objects and the fixed 300-byte wire layout. The static Create
 * reads the op byte, picks a request or reply subclass and lets Unmarshal fill it, while
 * GetMarshalledData runs Marshal into a fresh 300-byte buffer. The base class holds the fields
 * both directions share (hardware type and address, transaction id, flags, vendor options) and
 * reaches the others through abstract getters and protected setters. Each subclass stores only the
 * fields its direction carries: it ignores the others on read and reports zero or null for them on
 * write, so a parsed request keeps no server, gateway or file fields. The 64-byte tail of the
 * buffer is handled by BootpVendorOptions.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ixdalin.Omneo.Helpers.Bootp
{
    public abstract class BootpMessage
    {
        #region Nested types

        /// <summary>
        /// Values of the one-byte hardware type field. Unmarshal rejects any byte above
        /// HighestKnown with InvalidDataException, and Create turns that into a null message.
        /// </summary>
        public enum HardwareType {
            Unknown = 0,
            Ethernet = 1,
            ExperimentalEthernet = 2,
            AmateurRadioAX25 = 3,
            ProteonProNETTokenRing = 4,
            Chaos = 5,
            IEEE802Networks = 6,
            ARCNET = 7,
            Hyperchannel = 8,
            Lanstar = 9,
            AutonetShortAddress = 10,
            LocalTalk = 11,
            LocalNet = 12,
            UltraLink = 13,
            SMDS = 14,
            FrameRelay = 15,
            AsynchronousTransmissionMode1 = 16,
            HDLC = 17,
            FibreChannel = 18,
            AsynchronousTransmissionMode2 = 19,
            SerialLine = 20,
            SynchronousTransmissionMode3 = 21,
            HighestKnown = SynchronousTransmissionMode3
        };

        /// <summary>
        /// Value of the first (op) byte. Create builds a message only for REQUEST and REPLY and
        /// returns null for any other byte.
        /// </summary>
        public enum MessageType {
            BOOTP_UNKNOWN = 0,
            BOOTP_REQUEST = 1,
            BOOTP_REPLY = 2
        }

        /// <summary>
        /// Only the broadcast bit survives writing, because Marshal masks every other bit out of
        /// the 16-bit flags field.
        /// </summary>
        [System.Flags]
        public enum MessageFlags
        {
            BOOTP_BROADCAST = 0x8000,
            ALL_VALID_FLAGS = BOOTP_BROADCAST
        }

        #endregion Nested types

        #region Constants

        /// <summary>
        /// Sum of the fixed fields: op, htype, hlen and hops (4) + xid (4) + secs and flags (4) +
        /// four IPv4 addresses (16) + chaddr (16) + server name (64) + file (128) = 236. Adding the
        /// 64-byte vendor area gives 300.
        /// </summary>
        private const int BOOTP_MESSAGE_SIZE = 300;
        private const int CLIENT_HARDWARE_ADDRESS_LENGTH = 16;
        private const int SERVER_HOST_NAME_LENGTH = 64;
        private const int BOOT_FILE_NAME_LENGTH = 128;
        private const int IP_ADDRESS_LENGTH = 4;

        #endregion Constants

        #region Class members

        private readonly byte[] UNKNOWN_ADDRESS = new byte[IP_ADDRESS_LENGTH];

        private MessageType m_messageType;
        private HardwareType m_hardwareType;
        private long m_transactionId;
        private MessageFlags m_flags;        
        private PhysicalAddress m_hardwareAddress;
        /// <summary>
        /// Null until it is set or until Unmarshal runs. In that case Marshal writes the 64-byte
        /// zero block instead.
        /// </summary>
        private BootpVendorOptions m_vendorOptions;

        #endregion Class members

        #region Properties

        /// <summary>
        /// Direction-specific fields. A subclass either stores the value or always returns zero or
        /// null, and Marshal writes whatever these return.
        /// </summary>
        public abstract byte Hops { get; }
        public abstract int SecondsBooting { get; }
        public abstract IPAddress ClientAddress { get; }
        public abstract IPAddress AssignedClientAddress { get; }
        public abstract IPAddress ServerAddress { get; }
        public abstract IPAddress GatewayAddress { get; }
        public abstract string ServerHostName { get; }
        public abstract string BootFileName { get; }

        /// <summary>
        /// Called only by Unmarshal. A subclass with no storage for a field ignores the value.
        /// </summary>
        protected abstract void SetHops(byte hops);
        protected abstract void SetSecondsBooting(int secondsBooting);
        protected abstract void SetClientAddress(IPAddress address);
        protected abstract void SetAssignedClientAddress(IPAddress address);
        protected abstract void SetServerAddress(IPAddress address);
        protected abstract void SetGatewayAddress(IPAddress address);
        protected abstract void SetServerHostName(string hostName);
        protected abstract void SetBootFileName(string fileName);

        public MessageType Type
        {
            get { return m_messageType; }
        }

        public HardwareType HardwareAddressType
        {
            get { return m_hardwareType; }
        }

        public long TransactionId
        {
            get { return m_transactionId; }
        }

        public MessageFlags Flags {
	        get { return m_flags; }
        }

        public PhysicalAddress HardwareAddress {
	        get { return m_hardwareAddress; }
        }

        public BootpVendorOptions VendorOptions {
	        get { return m_vendorOptions; }
	        set { m_vendorOptions = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Used by Create before Unmarshal. Every other field stays at its default until Unmarshal
        /// fills it.
        /// </summary>
        protected BootpMessage(MessageType messageType)
        {
            m_messageType = messageType;
        }

        /// <summary>
        /// For GetMarshalledData to succeed, hardwareAddress must be non-null and at most 16 bytes
        /// long, because Marshal reads its bytes and pads them to 16.
        /// </summary>
        protected BootpMessage(MessageType messageType, HardwareType hardwareType, long transactionId, MessageFlags flags , PhysicalAddress hardwareAddress)
        {
            m_messageType = messageType;
            m_hardwareType = hardwareType;
            m_transactionId = transactionId;
            m_flags = flags;
            m_hardwareAddress = hardwareAddress;
        }

        #endregion Constructors

        #region Instance methods (public)

        /// <summary>
        /// Always returns a 300-byte array. Any bytes that Marshal does not reach stay zero.
        /// </summary>
        public byte[] GetMarshalledData()
        {
            byte[] data = new byte[BOOTP_MESSAGE_SIZE];

            BootpBinaryWriter writer = null;
            try
            {
                writer = new BootpBinaryWriter(data);
                this.Marshal(writer);
            }
            finally
            {
                writer.Close();
            }

            return data;
        }

        #endregion Instance methods (public)

        #region Instance methods (private)

        /// <summary>
        /// Reads the fields after the op byte in wire order, since Create has already consumed that
        /// byte. The order of the reads below must match the order of Marshal's writes. A short
        /// buffer ends in EndOfStreamException or, for a truncated address, in an ArgumentException
        /// from the IPAddress constructor; Create catches both.
        /// </summary>
        private void Unmarshal(BootpBinaryReader r)
        {
            m_hardwareType = (HardwareType)r.ReadByte();
            if ((m_hardwareType < HardwareType.Unknown) || (m_hardwareType > HardwareType.HighestKnown))
            {
                throw new System.IO.InvalidDataException("Unknown hardware type");
            }
            // An hlen above 16 is rejected because chaddr is only 16 bytes wide. The skip below
            // then reads 16 - hlen bytes, for example 10 for a 6-byte Ethernet address.
            byte hardwareLength = r.ReadByte();
            if (hardwareLength > CLIENT_HARDWARE_ADDRESS_LENGTH)
            {
                throw new System.IO.InvalidDataException("Hardware address length too large");
            }
            this.SetHops(r.ReadByte());
            // xid is an unsigned 32-bit value held in a long, so it is never negative here.
            m_transactionId = r.ReadUInt32();
            this.SetSecondsBooting(r.ReadUInt16());
            m_flags = (MessageFlags)r.ReadUInt16();

            // for the following IP addresses, make sure that the servers send either NULL, or what they are supposed to send, but don't send INADDR_ANY sort of thing (0.0.0.0), since this will cause an exception upon decoding the address
            byte[] ipAddress = r.ReadBytes(IP_ADDRESS_LENGTH);

            if (IsUnknownAddress(ipAddress) || IPAddress.Broadcast.Equals(new IPAddress(ipAddress)))
            {
                this.SetClientAddress(null);
            }
            else
            {
                this.SetClientAddress(new IPAddress(ipAddress));
            }
            // Reply only.
            ipAddress = r.ReadBytes(IP_ADDRESS_LENGTH);
            if (IsUnknownAddress(ipAddress) || IPAddress.Broadcast.Equals(new IPAddress(ipAddress)))
            {
                this.SetAssignedClientAddress(null);
            }
            else
            {
                this.SetAssignedClientAddress(new IPAddress(ipAddress));
            }

            // Reply only.
            ipAddress = r.ReadBytes(IP_ADDRESS_LENGTH);
            if (IsUnknownAddress(ipAddress) || IPAddress.Broadcast.Equals(new IPAddress(ipAddress)))
            {
                this.SetServerAddress(null);
            }
            else
            {
                this.SetServerAddress(new IPAddress(ipAddress));
            }

            // Reply only.
            ipAddress = r.ReadBytes(IP_ADDRESS_LENGTH);
            if (IsUnknownAddress(ipAddress) || IPAddress.Broadcast.Equals(new IPAddress(ipAddress)))
            {
                this.SetGatewayAddress(null);
            }
            else
            {                
                this.SetGatewayAddress(new IPAddress(ipAddress));
            }

            // Client hardware address - use hardwareLength to read only the length actually specified in hardwareAddress
            byte[] hardwareAddress = r.ReadBytes(hardwareLength);
            m_hardwareAddress = new PhysicalAddress(hardwareAddress);

            // than read in the remaining bytes of the specified hardware address length
            // and skip the rest (since hardwareAddress is just 16 bytes in length, but HD specifies a '6' lengh  e.g. for ethernet
            r.ReadBytes(CLIENT_HARDWARE_ADDRESS_LENGTH - hardwareLength);                        
            
            // Fixed-width fields of 64 bytes (server name) and 128 bytes (boot file). Each is
            // consumed in full whatever the text length, so the vendor area always starts at byte
            // 236.
            this.SetServerHostName(r.ReadString(SERVER_HOST_NAME_LENGTH));            
            this.SetBootFileName(r.ReadString(BOOT_FILE_NAME_LENGTH));

            // parse vendor options
            m_vendorOptions = new BootpVendorOptions();
            // Options are read from the current position, which is the remaining vendor area. If
            // the fixed fields above run out of bytes, Create discards the whole message; running
            // out here keeps the message.
            try
            {
                m_vendorOptions.Unmarshal(r);
            }
            catch (System.IO.EndOfStreamException)
            {
                // a vendor area without an end option: keep the options read so far
            }
        }

        /// <summary>
        /// Writes every field in the order Unmarshal reads them, starting with the op byte that
        /// Create reads separately. For an Ethernet request, bytes 0 to 3 are 1, 1, 6 and the hop
        /// count.
        /// </summary>
        private void Marshal(BootpBinaryWriter w)
        {
            // Op code.
            w.Write((byte)this.Type);
            // Hardware type.
            w.Write((byte)this.HardwareAddressType);

            // HardwareAddress must be set here. Its length goes into hlen and also sets how much
            // padding follows chaddr.
            byte[] hardwareAddress = this.HardwareAddress.GetAddressBytes();            
            // Hardware length.
            w.Write((byte)hardwareAddress.Length);

            // Hops - client is setting this, not supported yet.
            w.Write(this.Hops);
            // Transaction ID.
            w.Write((UInt32)this.TransactionId);
            // Seconds since booted.
            w.Write((UInt16)this.SecondsBooting);
            // Flags.
            w.Write((UInt16)(this.Flags & MessageFlags.BOOTP_BROADCAST));

            // Client IP address - INADDR_ANY sort of thing comes out as 0.0.0.0 in this case which is OK
            if (this.ClientAddress != null)
            {
                w.Write(this.ClientAddress.GetAddressBytes());
            }
            else
            {
                w.Write(UNKNOWN_ADDRESS);
            }
            // Assigned client IP address.
            if (this.AssignedClientAddress != null)
            {
                w.Write(this.AssignedClientAddress.GetAddressBytes());
            }
            else
            {
                w.Write(UNKNOWN_ADDRESS);
            }
            // Server IP address.
            if (this.ServerAddress != null)
            {
                w.Write(this.ServerAddress.GetAddressBytes());
            }
            else
            {
                w.Write(UNKNOWN_ADDRESS);
            }
            // Gateway IP address.
            if (this.GatewayAddress != null) {
                w.Write(this.GatewayAddress.GetAddressBytes());
            }
            else {
                w.Write(UNKNOWN_ADDRESS);
            }
            // Write client hardware address and pad with empty values.
            // Write the hardware address with bytes != 0, 
            w.Write(hardwareAddress);
            // Fill the remaining bytes with empty values
            byte[] fill = new byte[CLIENT_HARDWARE_ADDRESS_LENGTH - hardwareAddress.Length];
            // Pads chaddr to its 16 bytes. A 6-byte Ethernet address gets 10 zero bytes, so the
            // server name still starts at byte 44.
            System.Array.Clear(fill, 0, fill.Length);
            w.Write(fill);
            // Write server host name (special processing because of the pading - will write
            // nul characters because Encoding.GetBytes("") will return 0 bytes).
            w.Write(this.ServerHostName, SERVER_HOST_NAME_LENGTH);
            // Write boot file name (special processing because of the pading - will write
            // nul characters because Encoding.GetBytes("") will return 0 bytes).
            w.Write(this.BootFileName, BOOT_FILE_NAME_LENGTH);

            // Vendor options.
            if (m_vendorOptions == null)
            {
                // With no options the vendor area is 64 zero bytes, which keeps the total at 300.
                w.Write(BootpVendorOptions.EMPTY_OPTIONS);
            }
            else
            {
                // BootpVendorOptions.Marshal pads its own output to 64 bytes.
                m_vendorOptions.Marshal(w);
            }
        }

        /// <summary>
        /// Returns true only for a 4-byte array of all zeros. The loop body is empty: the
        /// comparison happens in the increment clause, so it moves to the next byte only while
        /// every byte so far was zero. A shorter array, such as ReadBytes returns near the end of
        /// the data, gives false.
        /// </summary>
        private bool IsUnknownAddress(byte[] address)
        {
            bool unknownAddress = (address.Length == UNKNOWN_ADDRESS.Length);
            for (int i = 0; unknownAddress && (i < UNKNOWN_ADDRESS.Length); unknownAddress = (address[i] == UNKNOWN_ADDRESS[i]), i++);

            return unknownAddress;
        }

        #endregion Instance methods (private)

        #region Static members

        /// <summary>
        /// Returns null instead of throwing in four cases: null data, data of 2 bytes or fewer, an
        /// unknown op byte, or data that fails to parse. Only the last case is logged, and the
        /// reader is closed on every path where it was opened.
        /// </summary>
        public static BootpMessage Create(byte[] data)
        {
            BootpMessage msg = null;
            if ((data != null) && (data.Length > 2))
            {
                BootpBinaryReader reader = null;
                try
                {
                    reader = new BootpBinaryReader(data);
                    // Type - not included in the header definition since few bytes will follow.                    
                    MessageType messageType = (MessageType)reader.ReadByte();
                    // The chosen subclass decides, through its setters, which fields Unmarshal
                    // actually keeps.
                    switch (messageType)
                    {
                        case MessageType.BOOTP_REQUEST:
                            msg = new BootpRequestMessage();
                            break;
                        case MessageType.BOOTP_REPLY:
                            msg = new BootpReplyMessage();
                            break;
                    }
                    // An unknown op byte leaves msg null, so parsing is skipped and nothing is
                    // logged.
                    if (msg != null)
                    {
                        msg.Unmarshal(reader);
                    }
                }
                catch (System.IO.InvalidDataException)
                {
                    OmneoHelpersLogger.LogError("Invalid message received");
                    msg = null;
                }
                catch (System.IO.EndOfStreamException)
                {
                    OmneoHelpersLogger.LogError("Incomplete message received");
                    msg = null;
                }
                catch (ArgumentException)
                {
                    // An ArgumentException can come, for example, from a truncated address
                    // reaching the IPAddress constructor. It is therefore reported as an
                    // incomplete message too.
                    OmneoHelpersLogger.LogError("Incomplete message received");
                    msg = null;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            return msg;
        }

        #endregion Static methods
    }
    
    /// <summary>
    /// A message sent by a client. It keeps hops, seconds and the client address. The reply-only
    /// fields always read as null, so Marshal writes them as zeros.
    /// </summary>
    public class BootpRequestMessage : BootpMessage
    {
        private byte m_nrHops;
        private int m_secondsBooting;
        private IPAddress m_clientAddress;
        #region Properties

	    public override byte Hops {
		    get { return this.m_nrHops; }
	    }

	    public override int SecondsBooting {
		    get { return this.m_secondsBooting; }
	    }

	    public override IPAddress ClientAddress {
		    get { return this.m_clientAddress; }
	    }

	    public override IPAddress AssignedClientAddress {
		    get { return null; }
	    }

	    public override IPAddress ServerAddress {
		    get { return null; }
	    }

	    public override IPAddress GatewayAddress {
		    get { return null; }
	    }

        public override string ServerHostName {
            get { return null; }
        }

        public override string BootFileName {
            get { return null; }
        }

        #endregion Properties

        #region Constructors

        public BootpRequestMessage() : base (MessageType.BOOTP_REQUEST)
        {
            // Nothing to be done.
        }

        public BootpRequestMessage(HardwareType hardwareType, long transactionId, MessageFlags flags, PhysicalAddress hardwareAddress, 
            byte nrHops, int secondsBooting, IPAddress clientAddress) : base(MessageType.BOOTP_REQUEST, hardwareType, transactionId, flags, hardwareAddress)
        {
            m_nrHops = nrHops;
            m_secondsBooting = secondsBooting;
            m_clientAddress = clientAddress;
        }

        #endregion Constructors

        #region BootpMessage overrides

        protected override void SetHops(byte hops)
        {
            this.m_nrHops = hops;
        }
        
        protected override void SetSecondsBooting(int secondsBooting)
        {
            m_secondsBooting = secondsBooting;
        }

        protected override void SetClientAddress(IPAddress address)
        {
            m_clientAddress = address;
        }

        protected override void SetAssignedClientAddress(IPAddress address)
        {
            // Nothing to be done.
        }

        protected override void SetServerAddress(IPAddress address)
        {
            // Nothing to be done.
        }

        protected override void SetGatewayAddress(IPAddress address)
        {
            // Nothing to be done.
        }
        
        protected override void SetServerHostName(string hostName)
        {
            // Nothing to be done.
        }
        
        protected override void SetBootFileName(string fileName)
        {
            // Nothing to be done.
        }

        #endregion BootpMessage overrides
    }

    /// <summary>
    /// A message sent by a server. It keeps the assigned, server and gateway addresses, the server
    /// name and the boot file. Hops and seconds always read as zero and the client address as null,
    /// so Marshal writes those as zeros.
    /// </summary>
    public class BootpReplyMessage : BootpMessage
    {
        private IPAddress m_assignedClientAddress;
        private IPAddress m_serverAddress;
        private IPAddress m_gatewayAddress;
        private string m_serverHostName;
        private string m_bootFileName;

        #region Properties

	    public override byte Hops {
		    get { return 0; }
	    }

	    public override int SecondsBooting {
		    get { return 0; }
	    }

	    public override IPAddress ClientAddress {
		    get { return null; }
	    }

	    public override IPAddress AssignedClientAddress {
		    get { return m_assignedClientAddress; }
	    }

	    public override IPAddress ServerAddress {
		    get { return m_serverAddress; }
	    }

	    public override IPAddress GatewayAddress {
		    get { return m_gatewayAddress; }
	    }

        public override string ServerHostName
        {
            get { return m_serverHostName; }
        }

        public override string BootFileName
        {
            get { return m_bootFileName; }
        }

        #endregion Properties

        #region Constructors

        public BootpReplyMessage() : base(MessageType.BOOTP_REPLY)
        {
            // Nothing to be done.
        }

        public BootpReplyMessage(HardwareType hardwareType, long transactionId, MessageFlags flags, PhysicalAddress hardwareAddress, 
            IPAddress assignedClientAddress, IPAddress serverAddress, IPAddress gatewayAddress, string serverHostName, string bootFileName) : 
            base(MessageType.BOOTP_REPLY, hardwareType, transactionId, flags, hardwareAddress)
        {
            m_assignedClientAddress = assignedClientAddress;
            m_serverAddress = serverAddress;
            m_gatewayAddress = gatewayAddress;
            m_serverHostName = serverHostName;
            m_bootFileName = bootFileName;
        }

        #endregion Constructors

        #region BootpMessage overrides

        protected override void SetHops(byte hops)
        {
            // No need to set the hops, since the client always sends 0.
        }

        protected override void SetSecondsBooting(int secondsBooting)
        {
            // Nothing to be done.
        }

        protected override void SetClientAddress(IPAddress address)
        {
            // Nothing to be done.
        }

        protected override void SetAssignedClientAddress(IPAddress address)
        {
            m_assignedClientAddress = address;
        }

        protected override void SetServerAddress(IPAddress address)
        {
            m_serverAddress = address;
        }

        protected override void SetGatewayAddress(IPAddress address)
        {
            m_gatewayAddress = address;
        }

        protected override void SetServerHostName(string hostName)
        {
            m_serverHostName = hostName;
        }
        
        protected override void SetBootFileName(string fileName)
        {
            m_bootFileName = fileName;
        }

        #endregion BootpMessage overrides
    }
}
