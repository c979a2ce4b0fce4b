/*
 * Models TFTP packets as a class hierarchy that converts between message objects and byte arrays.
 * To send, GetMarshalledData allocates exactly Size bytes and calls the virtual Marshal. Every
 * override first calls the base to write the 2-byte opcode and then writes its own fields, so each
 * Size override must count exactly what its Marshal writes. To receive, Create reads the opcode,
 * builds an empty instance of the matching subclass, sets ExpectedLength to the packet length and
 * lets Unmarshal continue on the same reader past the opcode. Strings travel as zero-terminated
 * ASCII, so each adds its Length plus one to Size.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    /// <summary>
    /// Base of every message: it holds the opcode and supplies the marshal and unmarshal framework,
    /// and its protected constructor means only subclasses are instantiated.
    /// </summary>
    public class TftpMessage
    {
        #region Const
        /// <summary>
        /// Option names as they appear on the wire; the read request matches incoming names against
        /// them ignoring case.
        /// </summary>
        public const string BLKSIZE_ID = "blksize";
        public const string TIMEOUT_ID = "timeout";
        public const string TSIZE_ID = "tsize";
        #endregion


        #region Enums

        /// <summary>
        /// Tftp Message types
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Zero has no case in Create, so a packet with this opcode yields null, as does any
            /// value above 6.
            /// </summary>
            TFTP_NONE = 0,
            TFTP_RRQ = 1,    /* Read request */
            TFTP_WRQ = 2,    /* Write request */
            TFTP_DATA = 3,   /* Data packet */
            TFTP_ACK = 4,    /* Acknowledgment */
            TFTP_ERROR = 5,   /* Error */
            TFTP_OACK = 6    /* Option ack */
        }
        #endregion

        #region Variables
        private MessageType m_messageType;
        /// <summary>
        /// Length of the whole packet in bytes, opcode included. Create sets it before Unmarshal,
        /// and the data message uses it to know how many payload bytes follow.
        /// </summary>
        private int m_expectedLength;
        #endregion

        #region Public Properties
        public MessageType Type { get { return m_messageType; } }
        public int ExpectedLength { get { return m_expectedLength; } set { m_expectedLength = value; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Message constructor
        /// </summary>
        /// <param name="messageType">MessageType, the types of the message<see cref="MessageType"/></param>
        protected TftpMessage(MessageType messageType)
        {
            m_messageType = messageType;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method that marshalls this Tftp Message into a byte[]
        /// </summary>
        /// <returns>The marshalled data of this Tftp Message.</returns>
        public byte[] GetMarshalledData()
        {

            // Size is read before anything is written, so the buffer fits the message exactly and
            // no extra bytes trail it.
            byte[] typeInByteArray = new byte[Size];
            TftpBinaryWriter writer = null;
            try
            {
                writer = new TftpBinaryWriter(typeInByteArray);
                // Dispatches to the most derived Marshal, which chains down to the base opcode
                // write.
                Marshal(writer);
            }
            finally
            {
                // Closed in finally so the writer is released even when a Marshal override throws.
                if (writer != null)
                    writer.Close();
            }

            return typeInByteArray;
        }

        /// <summary>
        /// Virtual unmarshall function to be overloaded in derived classes.
        /// </summary>
        /// <param name="reader">the wrapped byte data</param>
        protected virtual void Unmarshal(System.IO.BinaryReader reader)
        {
        }

        /// <summary>
        /// Virtual marshall function to be overloaded in derived classes
        /// </summary>
        /// <param name="writer">the writer the data is written to</param>
        protected virtual void Marshal(System.IO.BinaryWriter writer)
        {
            // Two bytes, matching the base Size of 2.
            if (writer != null)
                writer.Write((ushort)Type);
        }

        /// <summary>
        /// Virtual size function to be overloaded in derived classes
        /// </summary>
        /// <returns>the size of the object</returns>
        protected virtual int Size
        {
            get { return 2; }
        }
        #endregion

        #region  Static Methods

        /// <summary>
        /// The create factory, creates a TftpMessage out of a array of bytes.
        /// </summary>
        /// <param name="data">The data to be wrapped in the bytes</param>
        /// <returns>The Tftp Message that was could be made from the received data.</returns>
        public static TftpMessage Create(byte[] data)
        {
            TftpMessage message = null;
            // A packet must carry more than the 2-byte opcode; null, empty or opcode-only input
            // returns null without being read.
            if (data != null && data.Length > 2)
            {
                TftpBinaryReader reader = null;
                try
                {
                    reader = new TftpBinaryReader(data);
                    // An opcode outside the handled cases leaves message null, and null is what is
                    // returned.
                    MessageType msgType = (MessageType)reader.ReadUInt16();
                    switch (msgType)
                    {
                        case MessageType.TFTP_RRQ:
                            message = new TftpRRQMessage();
                            break;
                        case MessageType.TFTP_WRQ:
                            message = new TftpWRQMessage();
                            break;
                        case MessageType.TFTP_ACK:
                            message = new TftpAckMessage();
                            break;
                        case MessageType.TFTP_DATA:
                            message = new TftpDataMessage();
                            break;
                        case MessageType.TFTP_ERROR:
                            message = new TftpErrorMessage();
                            break;
                        case MessageType.TFTP_OACK:
                            message = new TftpOAckMessage();
                            break;
                    }
                    if (message != null)
                    {
                        // Must be set before Unmarshal, because TftpDataMessage computes its
                        // payload length from it.
                        message.ExpectedLength = data.Length;
                        message.Unmarshal(reader);
                    }
                }
                catch (EndOfStreamException)
                {
                    OmneoHelpersLogger.LogError("Incomplete message received");
                    message = null;
                }
                finally
                {
                    // Closed in finally on both the success and the failure path.
                    if (reader != null)
                        reader.Close();
                }
            }

            return message;
        }
        #endregion
    }

    /// <summary>
    /// Read request: file name and mode, followed by optional negotiation of block size, timeout
    /// and tsize.
    /// </summary>
    public class TftpRRQMessage : TftpMessage
    {
        #region Const
        /// <summary>
        /// Values kept when the request omits an option or sends one that does not parse.
        /// </summary>
        private const ushort DEFAULT_BLKSIZE = 512;
        private const ushort DEFAULT_TIMEOUT = 2;
        private const ushort DEFAULT_TRANSFERSIZE = 0;
        #endregion

        #region Variables
        private String m_fileName;
        private String m_mode;
        private ushort m_blkSize = TftpRRQMessage.DEFAULT_BLKSIZE;
        private ushort m_timeout = TftpRRQMessage.DEFAULT_TIMEOUT;
        /// <summary>
        /// Only 0 is ever kept: any other parsed tsize is logged and reset.
        /// </summary>
        private uint m_transferSize = TftpRRQMessage.DEFAULT_TRANSFERSIZE;
        /// <summary>
        /// Holds only the options that parsed and were accepted, keyed by the name as received and
        /// paired with the original value string.
        /// </summary>
        private Dictionary<string, string> m_options = new Dictionary<string, string>();
        #endregion

        #region Public Properties
        public string FileName { get { return m_fileName; } }
        public string Mode { get { return m_mode; } }
        public ushort BlockSize { get { return m_blkSize; } }
        public ushort TimeOut { get { return m_timeout; } }
        public Dictionary<string, string> Options { get { return m_options; } }
        #endregion

        #region Constructors
        public TftpRRQMessage()
            : base(MessageType.TFTP_RRQ)
        {
        }

        /// <summary>
        /// Block size stays at its default with these constructors; only the timeout can be chosen.
        /// </summary>
        public TftpRRQMessage(string fileName, string mode)
            : base(MessageType.TFTP_RRQ)
        {
            m_fileName = fileName;
            m_mode = mode;
        }

        public TftpRRQMessage(string fileName, string mode, ushort timeout)
            : base(MessageType.TFTP_RRQ)
        {
            m_fileName = fileName;
            m_mode = mode;
            m_timeout = timeout;
        }
        #endregion

        #region Private Methods
        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                // The base version reads nothing, because Create has already consumed the opcode.
                base.Unmarshal(reader);
                // File name and mode follow the opcode as zero-terminated strings; whatever
                // remains is option name/value pairs.
                m_fileName = reader.ReadString();
                m_mode = reader.ReadString();

                // Options
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    // Each option is read as a name string and a value string, until the reader
                    // reaches the end of the packet.
                    string optionName = reader.ReadString();
                    string optionValue = reader.ReadString();
                    // General policy. 
                    // Follow RFC2347 by not re-negotiating an option a second time.
                    if (!m_options.ContainsKey(optionName))
                    {
                        // Tracks whether the option is recorded in m_options; unknown names never
                        // set it, so they are logged and dropped.
                        bool acced = false;
                        if (optionName.Equals(BLKSIZE_ID, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // TryParse sets the field to 0 on failure, hence the reset. For
                            // example, a value of "abc" or "70000" leaves 512 and the option
                            // unrecorded.
                            acced = UInt16.TryParse(optionValue, out m_blkSize);
                            if (!acced)
                            {
                                m_blkSize = TftpRRQMessage.DEFAULT_BLKSIZE;
                            }
                        }
                        else if (optionName.Equals(TIMEOUT_ID, System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Same pattern as blksize: an unparsable value restores the default of
                            // 2, and the option is not recorded.
                            acced = UInt16.TryParse(optionValue, out m_timeout);
                            if (!acced)
                            {
                                m_timeout = TftpRRQMessage.DEFAULT_TIMEOUT;
                            }
                        }
                        else if (optionName.Equals(TSIZE_ID, System.StringComparison.OrdinalIgnoreCase))
                        {
                            acced = UInt32.TryParse(optionValue, out m_transferSize);
                            if (!acced) // Unable to parse, use default
                            {
                                m_transferSize = TftpRRQMessage.DEFAULT_TRANSFERSIZE;
                            }
                            else
                            {
                                // A tsize that parses but is not 0, for example "1024", is logged,
                                // not recorded, and reset to 0.
                                if (m_transferSize != DEFAULT_TRANSFERSIZE)
                                {
                                    OmneoHelpersLogger.LogWarning(String.Format(CultureInfo.InvariantCulture,
                                        "TFTP Read Request with option tsize {0} received which is invalid (should be 0)",
                                        m_transferSize));
                                    acced = false; // invalid option received
                                    m_transferSize = DEFAULT_TRANSFERSIZE;
                                }
                            }
                        }
                        else
                        {
                            OmneoHelpersLogger.LogWarning(
                                String.Format(CultureInfo.InvariantCulture, "Unknown TFTP option received {0}", optionName));
                        }

                        // A name that was recorded is skipped on later occurrences; one that
                        // failed is not recorded, so a later occurrence of the same name is still
                        // parsed.
                        if (acced)
                        {
                            m_options.Add(optionName, optionValue);
                        }
                    }
                }
            }
        }

        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                writer.Write(m_fileName);
                writer.Write(m_mode);
                // Only the timeout is written as an option, and only when it differs from the
                // default of 2; block size and tsize are not sent.
                if (DEFAULT_TIMEOUT != m_timeout)
                {
                    writer.Write(TftpMessage.TIMEOUT_ID);
                    writer.Write(m_timeout.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        protected override int Size
        {
            get
            {
                // Mirrors Marshal byte for byte. For example, "boot.bin", "octet" and timeout 5
                // give 2 + 9 + 6 + (8 + 2) = 27.
                int currentSize = base.Size + (m_fileName.Length + 1) + (m_mode.Length + 1);
                if (DEFAULT_TIMEOUT != m_timeout)
                {
                    currentSize += (TftpMessage.TIMEOUT_ID.Length + 1
                        + m_timeout.ToString(CultureInfo.InvariantCulture).Length + 1);
                }
                return currentSize;
            }
        }
        #endregion
    }

    /// <summary>
    /// Write request: file name and mode only; no options are parsed or written.
    /// </summary>
    public class TftpWRQMessage : TftpMessage
    {
        #region Const
        private const string REQUEST_MODE_NETASCII = "NETASCII";
        private const string REQUEST_MODE_OCTET = "OCTET";
        private const string REQUEST_MODE_MAIL = "MAIL";
        #endregion

        #region Variables
        private String m_fileName;
        private String m_mode;
        #endregion

        #region Public Properties
        public string FileName { get { return m_fileName; } }
        public string Mode { get { return m_mode; } }
        #endregion

        #region Constructors
        public TftpWRQMessage()
            : base(MessageType.TFTP_WRQ)
        {
        }

        public TftpWRQMessage(string fileName, string mode)
            : base(MessageType.TFTP_WRQ)
        {
            // Empty strings are rejected too, also as ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
                throw new System.ArgumentNullException("fileName");
            if (string.IsNullOrEmpty(mode))
                throw new System.ArgumentNullException("mode");
            m_fileName = fileName;
            // RFC1350 modes may be upper or lower case; the mode is stored in upper case
            m_mode = mode.ToUpperInvariant();
        }
        #endregion

        #region Compressor methods
        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                base.Unmarshal(reader);
                // Unmarshall extra fields
                m_fileName = reader.ReadString();
                // Incoming modes are upper-cased just as in the constructor, so Mode is upper case
                // whether the message was built or received.
                m_mode = reader.ReadString().ToUpperInvariant();
            }
        }

        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                writer.Write(m_fileName);
                writer.Write(m_mode);
            }
        }

        protected override int Size
        {
            // Opcode plus two zero-terminated strings. For example, "a.txt" with "OCTET" gives 2 +
            // 6 + 6 = 14.
            get { return base.Size + m_fileName.Length + 1 + m_mode.Length + 1; }
        }
        #endregion
    }

    /// <summary>
    /// Data packet: a block number followed by raw payload bytes.
    /// </summary>
    public class TftpDataMessage : TftpMessage
    {
        #region Variables
        private UInt16 m_block;
        /// <summary>
        /// Payload; it may be null when constructed that way, which Marshal and Size treat as no
        /// bytes.
        /// </summary>
        private byte[] m_data;
        #endregion

        #region Public Properties
        public UInt16 BlockId { get { return m_block; } }
        #endregion

        #region Constructors
        public TftpDataMessage()
            : base(MessageType.TFTP_DATA)
        {

        }

        public TftpDataMessage(UInt16 blockId, byte[] data)
            : base(MessageType.TFTP_DATA)
        {
            m_block = blockId;
            m_data = data;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the stored array itself, so changes made by the caller show up in this message.
        /// </summary>
        public byte[] GetData()
        {
            return m_data;
        }
        #endregion

        #region Compressor methods
        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                // After the base call, the block number is read. The payload length is then
                // ExpectedLength minus 2 for the opcode and 2 for the block number, so a 516-byte
                // packet yields 512 payload bytes.
                base.Unmarshal(reader);
                // Unmarshall extra fields
                m_block = reader.ReadUInt16();
                // now read the rest as data
                m_data = reader.ReadBytes((this.ExpectedLength - base.Size - 2));
            }
        }

        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                writer.Write(m_block);
                // A null payload writes only the opcode and block number, giving a 4-byte packet.
                if (m_data != null)
                {
                    writer.Write(m_data);
                }
            }
        }

        protected override int Size
        {
            get
            {
                int dataSize = 0;
                if (m_data != null)
                    dataSize = m_data.Length;
                // For example, a 512-byte payload gives 2 + 2 + 512 = 516.
                return base.Size + 2 + dataSize;
            }
        }
        #endregion
    }

    /// <summary>
    /// Acknowledgement carrying a single block number.
    /// </summary>
    public class TftpAckMessage : TftpMessage
    {
        #region Variables
        private UInt16 m_block;
        #endregion

        #region Public Properties
        public UInt16 Block
        {
            get { return m_block; }
        }
        #endregion

        #region Constructors
        public TftpAckMessage()
            : base(MessageType.TFTP_ACK)
        {
        }

        public TftpAckMessage(UInt16 blockid)
            : base(MessageType.TFTP_ACK)
        {
            m_block = blockid;
        }
        #endregion

        #region Compressor methods
        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                base.Unmarshal(reader);
                // Unmarshall extra fields
                m_block = reader.ReadUInt16();
            }
        }

        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                writer.Write(m_block);
            }
        }

        protected override int Size
        {
            // Opcode plus block number, always 4 bytes.
            get { return base.Size + 2; }
        }
        #endregion
    }

    /// <summary>
    /// Option acknowledgement: only name/value pairs follow the opcode.
    /// </summary>
    public class TftpOAckMessage : TftpMessage
    {
        #region Variables
        private Dictionary<string, string> m_options = new Dictionary<string, string>();
        #endregion

        #region Constructors
        public TftpOAckMessage()
            : base(MessageType.TFTP_OACK)
        {
        }

        public TftpOAckMessage(Dictionary<string, string> options)
            : base(MessageType.TFTP_OACK)
        {
            // Keeps the caller's dictionary itself, so later changes to it alter what Marshal and
            // Size see.
            this.m_options = options;
        }
        #endregion

        #region Compressor methods
        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                // Pairs are written in the dictionary's enumeration order, each as two
                // zero-terminated strings.
                foreach (KeyValuePair<string, string> option in m_options)
                {
                    writer.Write(option.Key);
                    writer.Write(option.Value);
                }
            }
        }

        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                base.Unmarshal(reader);
                // Reads name/value pairs until the packet is consumed. Create never gets here with
                // zero options, because it rejects 2-byte packets.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string optionKey = reader.ReadString();
                    string optionValue = reader.ReadString();
                    // The first value for a name wins; later duplicates, compared
                    // case-sensitively, are ignored.
                    if (!m_options.ContainsKey(optionKey))
                    {
                        m_options.Add(optionKey, optionValue);
                    }
                }
            }
        }

        protected override int Size
        {
            get
            {
                // Accumulated as a ushort. For example, blksize=1024 gives 2 + 8 + 5 = 15.
                ushort size = (ushort)base.Size;
                foreach (KeyValuePair<string, string> option in m_options)
                {
                    size += (ushort)(option.Key.Length + 1 + option.Value.Length + 1);
                }
                return size;
            }
        }
        #endregion
    }

    /// <summary>
    /// Error packet: a numeric code and a text message.
    /// </summary>
    public class TftpErrorMessage : TftpMessage
    {
        #region Enums

        /// <summary>
        /// Tftp Error codes
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Numeric codes carried in the 2 bytes after the opcode.
            /// </summary>
            TFTP_ERROR_UNDEFINED = 0,
            TFTP_ERROR_FILE_NOT_FOUND = 1,
            TFTP_ERROR_ACCESS_VIOLATION = 2,
            TFTP_ERROR_ALLOC_ERROR = 3,
            TFTP_ERROR_ILLEGAL_OP = 4,
            TFTP_ERROR_UNKNOWN_TID = 5,
            TFTP_ERROR_FILE_EXISTS = 6,
            TFTP_ERROR_INVALID_USER = 7
        }
        #endregion

        #region Variables
        private ErrorCode m_errorCode;
        private string m_errorMessage;
        #endregion

        #region Public Properties
        public ErrorCode Error { get { return m_errorCode; } }
        public string ErrorMessage { get { return m_errorMessage; } }
        #endregion

        #region Constructors
        public TftpErrorMessage()
            : base(MessageType.TFTP_ERROR)
        {
        }

        public TftpErrorMessage(ErrorCode err, string mess)
            : base(MessageType.TFTP_ERROR)
        {
            m_errorCode = err;
            m_errorMessage = mess;
        }
        #endregion

        #region Compressor methods
        protected override void Unmarshal(System.IO.BinaryReader reader)
        {
            if (reader != null)
            {
                // After the opcode come the 2-byte error code and the zero-terminated text.
                base.Unmarshal(reader);
                // Unmarshall extra fields
                m_errorCode = (ErrorCode)reader.ReadUInt16();
                m_errorMessage = reader.ReadString();
            }
        }

        protected override void Marshal(System.IO.BinaryWriter writer)
        {
            if (writer != null)
            {
                base.Marshal(writer);
                writer.Write((UInt16)m_errorCode);
                // The text is written with its zero terminator, which the + 1 in Size counts.
                writer.Write(m_errorMessage);
            }
        }

        protected override int Size
        {
            // For example, "File not found" (14 characters) gives 2 + 2 + 15 = 19.
            get { return base.Size + 2 + m_errorMessage.Length + 1; }
        }
        #endregion
    }
}
