/*
 * Defines the binary wire classes for a message protocol: command messages, a response base, fault
 * events and event originators, each tagged with a ClassId value. Every class reads its fields in
 * Unmarshal by calling the base first and then its own fields in declaration order, so on the wire
 * base fields always come before derived ones. Size mirrors this by adding the derived byte count
 * to base.Size. Strings travel as a 4-byte Int32 length followed by that many UTF-8 bytes, through
 * the shared helpers on OpenInterfaceMessage. Marshal, where present, writes the same fields in
 * the same order that Unmarshal reads them.
 */
using System;
using System.IO;
using System.Text;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// The fault classes without a body add no fields, so each reads and sizes exactly as
    /// FaultEvent does; only the ClassId value tells them apart when a message is decoded.
    /// </summary>
    [ClassId(4617268u)]
    public class DET_MediaClockFault : FaultEvent
    {
    }

    [ClassId(4617269u)]
    public class DET_ChargerFault : FaultEvent
    {
    }

    /// <summary>
    /// Derives from FaultEventWithSeverity rather than FaultEvent, so its layout is whatever that
    /// base reads, with no extra fields here.
    /// </summary>
    [ClassId(4617270u)]
    public class DET_Amp20VFault : FaultEventWithSeverity
    {
    }

    [ClassId(4617271u)]
    public class DET_AmpPsuFault : FaultEventWithSeverity
    {
    }

    [ClassId(4617272u)]
    public class DET_NetworkLatencyFault : FaultEventWithSeverity
    {
    }

    [ClassId(4617273u)]
    public class DET_SynchronizationFault : FaultEvent
    {
    }

    [ClassId(4617274u)]
    public class DET_AudioDelayFault : FaultEventWithSeverity
    {
    }

    [ClassId(4617275u)]
    public class DET_InternalPowerFault : FaultEvent
    {
    }

    [ClassId(4617276u)]
    public class DET_InternalCommunicationFault : FaultEvent
    {
        /// <summary>
        /// Starts null and is set only by Unmarshal, so Size should be read only after a successful
        /// Unmarshal.
        /// </summary>
        private string m_board = null;
        public string Board { get { return m_board; } }
        /// <summary>
        /// Adds the 4-byte length prefix plus the UTF-8 byte count of the board string; for a board
        /// of "io" that is 4 + 2 = 6 bytes past the fault base.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_board); } }
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            // Read after the FaultEvent fields, so the board string is the last item of this event
            // on the wire.
            m_board = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4617277u)]
    public class DET_VoIPFault : FaultEvent
    {
    }

    [ClassId(4617278u)]
    public class DET_RemoteOutputFault : FaultEvent
    {
    }

    [ClassId(4617279u)]
    public class DET_RemoteOutputLoopFault : FaultEvent
    {
    }

    [ClassId(4617280u)]
    public class DET_RemoteOutputConfigurationFault : FaultEvent
    {
    }

    [ClassId(4617281u)]
    public class DET_LicenseFault : FaultEvent
    {
    }

    [ClassId(4617282u)]
    public class DET_RemoteSystemFault : FaultEvent
    {
    }

    [ClassId(4617283u)]
    public class DET_RemoteMainPowerFault : FaultEvent
    {
    }

    [ClassId(4617284u)]
    public class DET_RemoteBackupPowerFault : FaultEvent
    {
    }

    [ClassId(4617285u)]
    public class DET_RemoteGroundFault : FaultEvent
    {
    }

    [ClassId(4617286u)]
    public class DET_RemoteFault : FaultEvent
    {
    }

    [ClassId(4617287u)]
    public class DET_PowerSupplyFault : FaultEvent
    {
    }

    [ClassId(4617288u)]
    public class DET_StackedSwitchMismatchFault : FaultEvent
    {
    }

    [ClassId(4617289u)]
    public class DET_RedundantDataPathFault : FaultEvent
    {
    }

    /// <summary>
    /// Has no ClassId and adds no fields; it only groups the originator kinds below so they share
    /// one base type.
    /// </summary>
    public class EventOriginator : OpenInterfaceClassMarshaller
    {
    }

    /// <summary>
    /// Carries no payload of its own; its bytes are only those of the marshaller base.
    /// </summary>
    [ClassId(4681730u)]
    public class NoEventOriginator : EventOriginator
    {
    }

    [ClassId(4681731u)]
    public class UnitEventOriginator : EventOriginator
    {
        /// <summary>
        /// Null until Unmarshal runs, so Size is only usable after decoding.
        /// </summary>
        private string m_sUnitName = null;

        public override int Size
        {
            // The 4 covers the Int32 length prefix that ReadString consumes ahead of the UTF-8
            // bytes.
            get { return base.Size + OpenInterfaceMessage.StringLength(m_sUnitName) + 4; }
        }

        public string UnitName
        {
            get { return m_sUnitName; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            // The unit name is the first field after the base, which is why every unit-based
            // originator below reads its own data after this string.
            m_sUnitName = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4681739u)]
    public class StackedUnitEventOriginator : UnitEventOriginator
    {
        /// <summary>
        /// One byte on the wire, read last, after all of the unit originator's fields.
        /// </summary>
        private byte m_stackId = 0;

        public override int Size
        {
            // Adds exactly one byte for the stack id on top of the unit originator's size.
            get { return base.Size + 1; }
        }

        public byte StackId
        {
            get { return m_stackId; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            // Checks the reader before the base call, so a null reader gives an
            // ArgumentNullException naming this parameter rather than an error raised deeper in
            // the base classes.
            if (null == r)
                throw new ArgumentNullException(nameof(r));

            base.Unmarshal(r);

            // Read after the unit name, matching the extra byte counted in Size.
            m_stackId = r.ReadByte();
        }
    }

    [ClassId(4681732u)]
    public class OpenInterfaceEventOriginator : EventOriginator
    {
        private string m_sTcpIpDeviceName = null;

        private uint m_uIpAddress = 0;
        private ushort m_uPortNumber = 0;

        private string m_sUserName = null;

        public override int Size
        {
            // Fixed part is two 4-byte string prefixes, the 4-byte address and the 2-byte port, 14
            // bytes in all; for a device name "ab" and user "op" the total is base.Size + 2 + 2 +
            // 14 = base.Size + 18.
            get { return base.Size +
                    OpenInterfaceMessage.StringLength(m_sTcpIpDeviceName) +
                    OpenInterfaceMessage.StringLength(m_sUserName) + 4 + 4 + 4 + 2; }
        }

        public string TcpIpDeviceName
        {
            get { return m_sTcpIpDeviceName; }
        }

        public uint IpAddress
        {
            get { return m_uIpAddress; }
        }

        public ushort PortNumber
        {
            get { return m_uPortNumber; }
        }

        public string Username
        {
            get { return m_sUserName; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            // Wire order is device name, address, port, then user name; changing this order breaks
            // decoding of every stored or incoming event of this kind.
            m_sTcpIpDeviceName = OpenInterfaceMessage.ReadString(r);
            // BinaryReader reads the address as a little-endian UInt32 exactly as it appears in
            // the stream; no byte-order conversion is applied here.
            m_uIpAddress = r.ReadUInt32();
            m_uPortNumber = r.ReadUInt16();
            m_sUserName = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4681733u)]
    public class ControlInputEventOriginator : UnitEventOriginator
    {
        /// <summary>
        /// Null until Unmarshal, like the unit name inherited from the base.
        /// </summary>
        private string m_sOriginatorName = null;

        public override int Size
        {
            // Adds the second string's prefix and bytes on top of the unit name already counted by
            // the base.
            get { return base.Size + OpenInterfaceMessage.StringLength(m_sOriginatorName) + 4; }
        }

        public string OriginatorName
        {
            get { return m_sOriginatorName; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            // Read after the unit name from UnitEventOriginator, so the layout is unit name, then
            // originator name.
            m_sOriginatorName = OpenInterfaceMessage.ReadString(r);
        }
    }

    /// <summary>
    /// Reuses the unit-name-plus-originator-name layout unchanged; only the ClassId differs from
    /// the control input and audio input variants.
    /// </summary>
    [ClassId(4681734u)]
    public class AudioOutputEventOriginator : ControlInputEventOriginator
    {
    }

    [ClassId(4681735u)]
    public class AudioInputEventOriginator : ControlInputEventOriginator
    {
    }

    [ClassId(4681737u)]
    public class UserEventOriginator : UnitEventOriginator
    {
        /// <summary>
        /// Holds the second string on the wire, read after the inherited unit name.
        /// </summary>
        private string m_sUserName = null;

        public override int Size
        {
            get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sUserName); }
        }

        /// <summary>
        /// Returns the string stored in m_sUserName, the one read after the unit name.
        /// </summary>
        public string OriginatorName
        {
            get { return m_sUserName; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            // Layout matches ControlInputEventOriginator: two length-prefixed strings, unit name
            // first.
            m_sUserName = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4681738u)]
    public class NetworkEventOriginator : EventOriginator
    {
        private uint m_uIpAddress = 0;
        private ushort m_uPortNumber = 0;

        private string m_sUserName = null;

        public override int Size
        {
            // Counts 4 bytes of address, 2 of port and the 4-byte prefix of the user name string,
            // plus its UTF-8 bytes.
            get { return base.Size + 4 + 2 + 4 + OpenInterfaceMessage.StringLength(m_sUserName); }
        }

        public uint IpAddress
        {
            get { return m_uIpAddress; }
        }

        public ushort PortNumber
        {
            get { return m_uPortNumber; }
        }

        public string Username
        {
            get { return m_sUserName; }
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            // Unlike OpenInterfaceEventOriginator there is no device name before the address; the
            // address is the first field after the base.
            m_uIpAddress = r.ReadUInt32();
            m_uPortNumber = r.ReadUInt16();
            m_sUserName = OpenInterfaceMessage.ReadString(r);
        }
    }

    /// <summary>
    /// Base of all protocol messages: adds the session and sequence numbers as an 8-byte header
    /// after the marshaller base, and hosts the static string helpers that every class in this file
    /// uses for its text fields.
    /// </summary>
    public class OpenInterfaceMessage : OpenInterfaceClassMarshaller
    {
        /// <summary>
        /// These MaxValue initializers are replaced by the constructor, which runs after field
        /// initializers, so a new message starts with both numbers at 0.
        /// </summary>
        private uint m_uSessionNumber = uint.MaxValue;
        private uint m_uSequenceNumber = uint.MaxValue;

        public uint SessionNumber { get { return m_uSessionNumber; } }

        public uint SequenceNumber { get { return m_uSequenceNumber; } }

        public override int Size
        {
            // 8 bytes: two 4-byte unsigned integers, session then sequence.
            get { return base.Size + 8; }
        }

        protected OpenInterfaceMessage()
        {
            m_uSessionNumber = 0;
            m_uSequenceNumber = 0;
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Session is written before sequence, matching the read order in Unmarshal.
            w.Write(m_uSessionNumber);
            w.Write(m_uSequenceNumber);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uSessionNumber = r.ReadUInt32();
            m_uSequenceNumber = r.ReadUInt32();
        }

        /// <summary>
        /// Returns only the UTF-8 byte count, not the 4-byte prefix; callers add the 4 themselves.
        /// For "héllo" it returns 6 since "é" takes two bytes. A null string is not accepted by
        /// GetByteCount and throws ArgumentNullException.
        /// </summary>
        public static int StringLength(string str)
        {
            return UTF8Encoding.UTF8.GetByteCount(str);
        }

        public static string ReadString(BinaryReader r)
        {
            // The length prefix is a signed 4-byte integer; a negative value is rejected before
            // any bytes are read.
            int iLength = r.ReadInt32();
            if (iLength < 0)
                throw new InvalidDataException("String length is negative.");

            Stream s = r.BaseStream;
            // On a seekable stream the claimed length is clipped to the bytes left, so a prefix of
            // 100 with 10 bytes remaining reads just those 10 instead of asking for more than
            // exists. Non-seekable streams skip this step.
            if (s.CanSeek)
            {
                long remaining = Math.Max(0L, s.Length - s.Position);
                if (iLength > remaining)
                    iLength = (int)remaining;
            }

            // ReadBytes returns fewer bytes than asked if the stream ends early, so the decoded
            // string may be shorter than the prefix claimed without an exception here.
            byte[] utf8Bytes = r.ReadBytes(iLength);

            // The UTF-8 bytes are converted to UTF-16 and then decoded; invalid UTF-8 sequences
            // are replaced by the encoding's replacement character rather than raising an error.
            byte[] unicodeBytes = UTF8Encoding.Convert(UTF8Encoding.UTF8, UnicodeEncoding.Unicode, utf8Bytes);
            return UnicodeEncoding.Unicode.GetString(unicodeBytes);
        }

        public static void WriteString(BinaryWriter w, string str)
        {
            // The prefix is the UTF-8 byte count, not the character count, so it matches exactly
            // the bytes written next.
            int iLength = StringLength(str);

            w.Write(iLength);
            // Writes exactly iLength bytes from the encoded array, so the reader's prefix and the
            // payload always agree.
            w.Write(UTF8Encoding.UTF8.GetBytes(str.ToCharArray()), 0, iLength);
        }
    }

    /// <summary>
    /// Adds no fields; commands carry the 8-byte header and then their own payload.
    /// </summary>
    public class OpenInterfaceCommandMessage : OpenInterfaceMessage
    {
    }

    public class OpenInterfaceResponseMessage : OpenInterfaceMessage
    {
        /// <summary>
        /// Sent as a 4-byte unsigned value directly after the header; any numeric value is accepted
        /// on read and cast to OI_ERROR without checking.
        /// </summary>
        private OI_ERROR m_errorCode;
        public OI_ERROR ErrorCode { get { return m_errorCode; } }
        public override int Size { get { return base.Size + 4; } }
        /// <summary>
        /// Lets callers tell responses apart from commands and notifications without checking the
        /// concrete type.
        /// </summary>
        public override bool IsResponse { get { return true; } }
        protected OpenInterfaceResponseMessage() { }
        protected OpenInterfaceResponseMessage(OI_ERROR responseError)
        {
            m_errorCode = responseError;
        }
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // The enum is cast to uint so the field is always 4 bytes on the wire, matching the 4
            // in Size.
            w.Write((uint)m_errorCode);
        }
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_errorCode = (OI_ERROR)r.ReadUInt32();
        }
    }

    /// <summary>
    /// Adds no fields; a notification with no body is only the 8-byte header.
    /// </summary>
    public class OpenInterfaceNotifyMessage : OpenInterfaceMessage
    {
    }

    [ClassId(4485122u)]
    public class OIP_Login : OpenInterfaceCommandMessage
    {
        private string m_sUserName = string.Empty;
        public string Username { get { return m_sUserName; } set { m_sUserName = value; } }

        private string m_sPassword = string.Empty;
        public string Password { get { return m_sPassword; } set { m_sPassword = value; } }

        /// <summary>
        /// Two length-prefixed strings; for user "admin" and password "pw" this is base.Size + 5 +
        /// 2 + 4 + 4 = base.Size + 15.
        /// </summary>
        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sUserName) + OpenInterfaceMessage.StringLength(m_sPassword) + 4 + 4; } }

        public OIP_Login() { }

        /// <summary>
        /// The given strings are stored as passed; a null argument makes Size and Marshal throw,
        /// since StringLength does not accept null.
        /// </summary>
        public OIP_Login(string sUser, string sPass)
        {
            m_sUserName = sUser;
            m_sPassword = sPass;
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            // User name goes first and password second, the same order Unmarshal reads them.
            OpenInterfaceMessage.WriteString(w, m_sUserName);
            OpenInterfaceMessage.WriteString(w, m_sPassword);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_sUserName = OpenInterfaceMessage.ReadString(r);
            m_sPassword = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485124u)]
    public class OIP_StopCall : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// MaxValue stays in place when the parameterless constructor is used and nothing is read;
        /// Unmarshal overwrites it.
        /// </summary>
        private uint m_callId = uint.MaxValue;
        public uint CallId { get { return m_callId; } }
        public override int Size { get { return base.Size + 4; } }

        public OIP_StopCall() { }
        public OIP_StopCall(uint iCallId)
        {
            m_callId = iCallId;
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            // The call id is the whole payload: 4 bytes after the header.
            w.Write(m_callId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_callId = r.ReadUInt32();
        }
    }

    /// <summary>
    /// Reuses the StopCall layout and constructors; only the ClassId distinguishes an abort from a
    /// stop.
    /// </summary>
    [ClassId(4485125u)]
    public class OIP_AbortCall : OIP_StopCall
    {
        public OIP_AbortCall() : base() { }
        public OIP_AbortCall(uint iCallId) : base(iCallId) { }

    }

    [ClassId(4485126u)]
    public class OIP_AddToCall : OpenInterfaceCommandMessage
    {
        private uint m_callId = uint.MaxValue;
        private string m_sRouting = string.Empty;

        public uint CallId { get { return m_callId; } }
        public string Routing { get { return m_sRouting; } }

        /// <summary>
        /// 4 bytes for the call id, 4 for the routing string prefix, plus the routing string's
        /// UTF-8 bytes.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 4 + OpenInterfaceMessage.StringLength(m_sRouting); } }

        public OIP_AddToCall() { }
        public OIP_AddToCall(uint callId, string resources)
        {
            m_callId = callId;
            m_sRouting = resources;
        }
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            // Call id first, then the routing string; Unmarshal reads them in this order.
            w.Write(m_callId);
            OpenInterfaceMessage.WriteString(w, m_sRouting);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_callId = r.ReadUInt32();
            m_sRouting = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485127u)]
    public class OIP_RemoveFromCall : OpenInterfaceCommandMessage
    {
        private uint m_callId = uint.MaxValue;
        private string m_sRouting = string.Empty;

        public uint CallId { get { return m_callId; } }
        public string Routing { get { return m_sRouting; } }

        /// <summary>
        /// Same layout and size as OIP_AddToCall: call id, then a length-prefixed routing string.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 4 + OpenInterfaceMessage.StringLength(m_sRouting); } }

        public OIP_RemoveFromCall() { }
        public OIP_RemoveFromCall(uint callId, string resources)
        {
            m_callId = callId;
            m_sRouting = resources;
        }
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            w.Write(m_callId);
            OpenInterfaceMessage.WriteString(w, m_sRouting);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_callId = r.ReadUInt32();
            m_sRouting = OpenInterfaceMessage.ReadString(r);
        }
    }

    /// <summary>
    /// Header-only command: its Size and bytes come entirely from OpenInterfaceMessage.
    /// </summary>
    [ClassId(4485128u)]
    public class OIP_AckAllFaults : OpenInterfaceCommandMessage
    {
    }

    [ClassId(4485129u)]
    public class OIP_ResetAllFaults : OpenInterfaceCommandMessage
    {
    }

    [ClassId(4485130u)]
    public class OIP_AckEvacAlarm : OpenInterfaceCommandMessage
    {
    }

    [ClassId(4485132u)]
    public class OIP_SetDateAndTime : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// MaxValue marks the fields of a message built with the parameterless constructor before
        /// Unmarshal fills them.
        /// </summary>
        private uint m_iYear = uint.MaxValue;
        private uint m_iMonth = uint.MaxValue;
        private uint m_iDay = uint.MaxValue;
        private uint m_iHour = uint.MaxValue;
        private uint m_iMinute = uint.MaxValue;
        private uint m_iSecond = uint.MaxValue;

        public uint Year { get { return m_iYear; } }
        public uint Month { get { return m_iMonth; } }
        public uint Day { get { return m_iDay; } }
        public uint Hour { get { return m_iHour; } }
        public uint Minute { get { return m_iMinute; } }
        public uint Second { get { return m_iSecond; } }

        /// <summary>
        /// Six 4-byte unsigned fields, 24 bytes after the header.
        /// </summary>
        public override int Size { get { return base.Size + 6 * 4; } }

        public OIP_SetDateAndTime()
        { }
        /// <summary>
        /// Values are stored without range checks, so a month of 13 or a second of 60 is sent
        /// unchanged.
        /// </summary>
        public OIP_SetDateAndTime(uint year, uint month, uint day, uint hour, uint minute, uint second)
        {
            m_iYear = year;
            m_iMonth = month;
            m_iDay = day;
            m_iHour = hour;
            m_iMinute = minute;
            m_iSecond = second;
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            // Fixed order year, month, day, hour, minute, second; Unmarshal relies on the same
            // sequence.
            w.Write(m_iYear);
            w.Write(m_iMonth);
            w.Write(m_iDay);
            w.Write(m_iHour);
            w.Write(m_iMinute);
            w.Write(m_iSecond);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_iYear = r.ReadUInt32();
            m_iMonth = r.ReadUInt32();
            m_iDay = r.ReadUInt32();
            m_iHour = r.ReadUInt32();
            m_iMinute = r.ReadUInt32();
            m_iSecond = r.ReadUInt32();
        }
    }

    [ClassId(4485133u)]
    public class OIP_SetSubscriptionAlarm : OpenInterfaceCommandMessage
    {
        private TOIAlarmType m_alarmType;
        public TOIAlarmType AlarmType { get { return m_alarmType; } }
        private bool m_bSubscription = true;
        public bool Subscription { get { return m_bSubscription; } }
        /// <summary>
        /// 5 bytes: the alarm type as a 4-byte int and the subscription flag as one byte.
        /// </summary>
        public override int Size { get { return base.Size + 5; } }

        public OIP_SetSubscriptionAlarm ()
        { }

        public OIP_SetSubscriptionAlarm (TOIAlarmType alarm, bool bSub)
        {
            m_alarmType = alarm;
            m_bSubscription = bSub;
        }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // The enum is widened to int so it always takes 4 bytes; the read side casts any int
            // back without validation.
            w.Write((int)m_alarmType);
            // BinaryWriter writes a bool as a single byte, which is the 1 counted in Size.
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_alarmType = (TOIAlarmType)r.ReadInt32();
            m_bSubscription = r.ReadBoolean();
        }
    }

    [ClassId(4485134u)]
    public class OIP_SetSubscriptionResources : OpenInterfaceCommandMessage
    {
        private string m_sResources = string.Empty;
        private bool m_bSubscription = true;

        public string Resources { get { return m_sResources; } }
        public bool Subscription { get { return m_bSubscription; } }

        /// <summary>
        /// The resources string's prefix and bytes, then one byte for the flag.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sResources) + 1; } }

        public OIP_SetSubscriptionResources()
        { }
        public OIP_SetSubscriptionResources(string sRes, bool bSub)
        {
            m_sResources = sRes;
            m_bSubscription = bSub;
        }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // String first, flag last; reversing these would make the reader take the flag byte as
            // part of the length prefix.
            OpenInterfaceMessage.WriteString(w, m_sResources);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
            m_bSubscription = r.ReadBoolean();
        }
    }

    /// <summary>
    /// Header-only command with no payload.
    /// </summary>
    [ClassId(4485135u)]
    public class OIP_GetNcoVersion : OpenInterfaceCommandMessage
    {
    }

    [ClassId(4485136u)]
    public class OIP_IncrementBgmVolume : OpenInterfaceCommandMessage
    {
        private string m_sResources = string.Empty;
        public string Resources { get { return m_sResources; } }
        /// <summary>
        /// Only the resources string: 4-byte prefix plus its UTF-8 bytes.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sResources); } }

        public OIP_IncrementBgmVolume() { }
        public OIP_IncrementBgmVolume(string sRes) { m_sResources = sRes; }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
        }
    }

    /// <summary>
    /// Inherits the increment layout and constructors; the ClassId alone marks it as a decrement.
    /// </summary>
    [ClassId(4485137u)]
    public class OIP_DecrementBgmVolume : OIP_IncrementBgmVolume
    {
        public OIP_DecrementBgmVolume() : base() { }
        public OIP_DecrementBgmVolume(string sRes) : base(sRes) { }
    }

    [ClassId(4485138u)]
    public class OIP_SetBgmVolume : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Signed, so negative volumes pass through Marshal and Unmarshal unchanged; MaxValue is
        /// the unset default.
        /// </summary>
        private int m_iVolume = int.MaxValue;
        private string m_sResources = string.Empty;

        public int Volume { get { return m_iVolume; } }
        public string Routing { get { return m_sResources; } }
        /// <summary>
        /// 4 bytes of volume, then the routing string's 4-byte prefix and bytes.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 4 + OpenInterfaceMessage.StringLength(m_sResources); } }

        public OIP_SetBgmVolume() { }
        public OIP_SetBgmVolume(int vol, string res) { m_iVolume = vol; m_sResources = res; }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Volume is written before the routing string, the order Unmarshal expects.
            w.Write(m_iVolume);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_iVolume = r.ReadInt32();
            m_sResources = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485139u)]
    public class OIP_AddBgmRouting : OpenInterfaceCommandMessage
    {
        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public string Channel { get { return m_sChannel; } }
        public string Resources { get { return m_sResources; } }

        /// <summary>
        /// Two length-prefixed strings: channel, then resources.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sChannel) + 4 + OpenInterfaceMessage.StringLength(m_sResources); } }

        public OIP_AddBgmRouting()
        { }
        public OIP_AddBgmRouting(string channel, string sRes)
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Channel first; the same order is used by the add, remove and set routing commands.
            OpenInterfaceMessage.WriteString(w, m_sChannel);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = OpenInterfaceMessage.ReadString(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485140u)]
    public class OIP_RemoveBgmRouting : OpenInterfaceCommandMessage
    {
        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public string Channel { get { return m_sChannel; } }
        public string Resources { get { return m_sResources; } }

        /// <summary>
        /// Identical layout to OIP_AddBgmRouting.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sChannel) + 4 + OpenInterfaceMessage.StringLength(m_sResources); } }

        public OIP_RemoveBgmRouting()
        { }
        public OIP_RemoveBgmRouting(string channel, string sRes)
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sChannel);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = OpenInterfaceMessage.ReadString(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485141u)]
    public class OIP_SetBgmRouting : OpenInterfaceCommandMessage
    {
        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public string Channel { get { return m_sChannel; } }
        public string Resources { get { return m_sResources; } }

        /// <summary>
        /// Identical layout to the add and remove routing commands; only the ClassId differs.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sChannel) + 4 + OpenInterfaceMessage.StringLength(m_sResources); } }

        public OIP_SetBgmRouting()
        { }
        public OIP_SetBgmRouting(string channel, string sRes)
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sChannel);
            OpenInterfaceMessage.WriteString(w, m_sResources);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = OpenInterfaceMessage.ReadString(r);
            m_sResources = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485142u)]
    public class OIP_SetSubscriptionBgmRouting : OpenInterfaceCommandMessage
    {
        private string m_channel = string.Empty;
        private bool m_bSubscription = true;

        public string Channel { get { return m_channel; } }
        public bool Subscription { get { return m_bSubscription; } }

        /// <summary>
        /// Channel string prefix and bytes, then one byte for the flag.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_channel) + 1; } }

        public OIP_SetSubscriptionBgmRouting()
        { }
        public OIP_SetSubscriptionBgmRouting(string channel, bool bSub)
        {
            m_channel = channel;
            m_bSubscription = bSub;
        }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Channel first, then the subscribe flag as a single byte.
            OpenInterfaceMessage.WriteString(w, m_channel);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_channel = OpenInterfaceMessage.ReadString(r);
            m_bSubscription = r.ReadBoolean();
        }
    }

    [ClassId(4485143u)]
    public class OIP_ReportFault : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Null when built with the parameterless constructor, so Size and Marshal need either the
        /// string constructor or a prior Unmarshal.
        /// </summary>
        private string m_sFaultDescription = null;
        public string FaultDescription { get { return m_sFaultDescription; } }
        /// <summary>
        /// The 4 covers the length prefix written by WriteString.
        /// </summary>
        public override int Size { get { return base.Size + OpenInterfaceMessage.StringLength(m_sFaultDescription) + 4; } }

        public OIP_ReportFault ()
        { }

        public OIP_ReportFault (string fault)
        {
            m_sFaultDescription = fault;
        }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            OpenInterfaceMessage.WriteString(w, m_sFaultDescription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sFaultDescription = OpenInterfaceMessage.ReadString(r);
        }
    }

    [ClassId(4485144u)]
    public class OIP_ResolveFault : OpenInterfaceCommandMessage
    {
        private uint m_uEventId = 0;
        public uint EventId { get { return m_uEventId; } }
        /// <summary>
        /// The event id is the only payload: 4 bytes after the header.
        /// </summary>
        public override int Size { get { return base.Size + 4; } }

        public OIP_ResolveFault ()
        { }
        
        public OIP_ResolveFault (uint eventId)
        {
            m_uEventId = eventId;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Event id as a 4-byte unsigned value; 0 when the parameterless constructor was used.
            w.Write(m_uEventId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    }

    [ClassId(4485145u)]
    public class OIP_AckFault : OpenInterfaceCommandMessage
    {
        private uint m_uEventId = 0;
        public uint EventId { get { return m_uEventId; } }
        /// <summary>
        /// Same 4-byte event-id payload as OIP_ResolveFault.
        /// </summary>
        public override int Size { get { return base.Size + 4; } }

        public OIP_AckFault ()
        { }
        
        public OIP_AckFault (uint eventId)
        {
            m_uEventId = eventId;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uEventId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    }

    [ClassId(4485146u)]
    public class OIP_ResetFault : OpenInterfaceCommandMessage
    {
        private uint m_uEventId = 0;
        public uint EventId { get { return m_uEventId; } }
        /// <summary>
        /// Same 4-byte event-id payload as the resolve and acknowledge commands.
        /// </summary>
        public override int Size { get { return base.Size + 4; } }

        public OIP_ResetFault ()
        { }
        
        public OIP_ResetFault (uint eventId)
        {
            m_uEventId = eventId;
        }
        
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uEventId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    }

    [ClassId(4485147u)]
    public class OIP_SetSubscriptionEvents : OpenInterfaceCommandMessage
    {
        private TOIDiagEventGroup m_diagEventGroup;
        /// <summary>
        /// Defaults to false, while the other subscription commands here default their flag to
        /// true.
        /// </summary>
        private bool m_bSubscription = false;

        public TOIDiagEventGroup DiagEventGroup { get { return m_diagEventGroup; } }
        public bool Subscription { get { return m_bSubscription; } }

        /// <summary>
        /// 4 bytes for the event group enum plus one byte for the flag.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 1; } }

        public OIP_SetSubscriptionEvents()
        { }
        public OIP_SetSubscriptionEvents(TOIDiagEventGroup group, bool bSubscribe)
        {
            m_diagEventGroup = group;
            m_bSubscription = bSubscribe;
        }
    
        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);
            // Group as a 4-byte int, then the flag; the read side casts any int back to the enum
            // unchecked.
            w.Write((int)m_diagEventGroup);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_diagEventGroup = (TOIDiagEventGroup)r.ReadInt32();
            m_bSubscription = r.ReadBoolean();
        }
    }

    /// <summary>
    /// Header-only command: only the session and sequence numbers are sent.
    /// </summary>
    [ClassId(4485159u)]
    public class OIP_KeepAlive : OpenInterfaceCommandMessage
    {
    }

    [ClassId(4485161u)]
    public class OIP_StartCreatedCall : OpenInterfaceCommandMessage
    {
        /// <summary>
        /// MaxValue until a constructor argument or Unmarshal supplies a real id.
        /// </summary>
        private uint m_callId = uint.MaxValue;
        public uint CallId { get { return m_callId; } }
        public override int Size { get { return base.Size + 4; } }

        public OIP_StartCreatedCall() { }
        public OIP_StartCreatedCall(uint callid)
        {
            m_callId = callid;
        }

        public override void Marshal(BinaryWriter w)
        {
            base.Marshal(w);

            // The call id is the whole payload, 4 bytes after the header, as in OIP_StopCall.
            w.Write(m_callId);
        }

        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_callId = r.ReadUInt32();
        }
    }
}
