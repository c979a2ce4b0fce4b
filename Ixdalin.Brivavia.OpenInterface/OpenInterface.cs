/*
 * Defines the binary messages of an interface protocol: a base message that adds session and
 * sequence numbers, command, response and notify message types built on it, event originator
 * types, and many command messages with their own payloads. Each payload type's Marshal calls the
 * base Marshal first and then writes its own fields in a fixed order, and Unmarshal reads them
 * back in that same order, because the stream carries no field tags. Size adds up the same fields.
 * Strings travel as a 32-bit char count followed by the chars, and every class that reads strings
 * has its own private ReadCountedString that reads them in chunks. String fields must hold a
 * value, from a constructor or from Unmarshal, before Size or Marshal runs, because both read the
 * string's Length.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// An event originator that carries a name: it appends one counted string after the fields that
    /// UnitEventOriginator reads.
    /// </summary>
    [ClassId(0x477005u)]
    public class ControlInputEventOriginator : Ixdalin.Brivavia.OpenInterface.UnitEventOriginator
    {
        /// <summary>
        /// Only Unmarshal assigns this field, so it stays null until Unmarshal has run; Size reads
        /// its Length and therefore needs Unmarshal to run first.
        /// </summary>
        private string m_sOriginatorName;

        public string OriginatorName
        {
            get
            {
                return m_sOriginatorName;
            }
        }

        /// <summary>
        /// Four bytes for the count plus one per char of the name; for example, the name "Mic1"
        /// adds 4 + 4 = 8 to the base size.
        /// </summary>
        public override int Size => base.Size + 4 + m_sOriginatorName.Length;

        /// <summary>
        /// Rejects a null reader before reading anything, then lets the base read its fields first
        /// so the stream is positioned at the name's count.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            if (r == null)
            {
                throw new System.ArgumentNullException("r");
            }

            base.Unmarshal(r);
            m_sOriginatorName = ReadCountedString(r);
        }

        /// <summary>
        /// Reads a 32-bit signed char count and then that many chars from the reader's encoding. A
        /// count of zero goes to ReadChars(0) and yields an empty string; a negative count is
        /// passed to ReadChars, which throws ArgumentOutOfRangeException for it.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Reads at most 4096 chars per call until the count is reached; a count of 10000 is
            // read as 4096, 4096 and then 1808 chars.
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                // ReadChars returns an empty array at the end of the stream. Breaking here returns
                // the chars read so far, so truncated input gives a shorter string instead of an
                // endless loop.
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Declares no members of its own, so it reads exactly the same fields as
    /// ControlInputEventOriginator and differs only in its ClassId.
    /// </summary>
    [ClassId(0x477006u)]
    public class AudioOutputEventOriginator : Ixdalin.Brivavia.OpenInterface.ControlInputEventOriginator
    {
    };

    /// <summary>
    /// Same layout as ControlInputEventOriginator, including the originator name, under its own
    /// ClassId.
    /// </summary>
    [ClassId(0x477007u)]
    public class AudioInputEventOriginator : Ixdalin.Brivavia.OpenInterface.ControlInputEventOriginator
    {
    };

    /// <summary>
    /// Derives from UnitEventOriginator directly rather than from ControlInputEventOriginator, so
    /// it carries no originator name.
    /// </summary>
    [ClassId(0x477008u)]
    public class UnitMenuEventOriginator : Ixdalin.Brivavia.OpenInterface.UnitEventOriginator
    {
    };
}

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// Base of every message type here: it appends a session number and a sequence number after the
    /// fields written by OpenInterfaceClassMarshaller.
    /// </summary>
    public class OpenInterfaceMessage : OpenInterfaceClassMarshaller
    {
        public uint SessionNumber => m_uSessionNumber;

        public uint SequenceNumber => m_uSequenceNumber;

        /// <summary>
        /// Two 32-bit unsigned fields add 8 bytes to the base size.
        /// </summary>
        public override int Size => base.Size + 8;

        /// <summary>
        /// The constructor body runs after these initializers and sets both numbers to 0, so a
        /// newly built message starts at 0; only Unmarshal changes them after that.
        /// </summary>
        private uint m_uSessionNumber = 0xFFFFFFFF;
        private uint m_uSequenceNumber = 0xFFFFFFFF;

        /// <summary>
        /// Protected, so only derived message types can create instances.
        /// </summary>
        protected OpenInterfaceMessage()
        {
            m_uSessionNumber = 0;
            m_uSequenceNumber = 0;
        }

        /// <summary>
        /// Writes the base fields, then the session number, then the sequence number. Unmarshal
        /// must read them in this same order, or every field that follows would shift.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uSessionNumber);
            w.Write(m_uSequenceNumber);
        }

        /// <summary>
        /// Mirrors Marshal: base fields first, then session and then sequence, each as 4 bytes.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_uSessionNumber = r.ReadUInt32();
            m_uSequenceNumber = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Groups command messages; it adds no fields, so its layout is exactly OpenInterfaceMessage's.
    /// </summary>
    public class OpenInterfaceCommandMessage : OpenInterfaceMessage
    {
    };

    /// <summary>
    /// Response messages append a 32-bit error code after the session and sequence numbers.
    /// </summary>
    public class OpenInterfaceResponseMessage : OpenInterfaceMessage
    {
        private OI_ERROR m_errorCode;

        public OI_ERROR ErrorCode => m_errorCode;

        /// <summary>
        /// Adds 4 bytes for the error code.
        /// </summary>
        public override int Size => base.Size + 4;

        /// <summary>
        /// Every response type reports true here; command and notify messages keep whatever the
        /// base class returns.
        /// </summary>
        public override bool IsResponse => true;

        /// <summary>
        /// Leaves the error code at the enum's default value until Unmarshal reads one.
        /// </summary>
        protected OpenInterfaceResponseMessage() : base()
        {
        }

        protected OpenInterfaceResponseMessage(OI_ERROR responseError) : base()
        {
            m_errorCode = responseError;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            // The cast to uint picks the 4-byte Write overload, which keeps Marshal consistent
            // with the 4 bytes that Size counts.
            w.Write((uint)m_errorCode);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            // The raw value is cast back without checking, so a code that no OI_ERROR member
            // declares is kept as a bare number.
            m_errorCode = (Ixdalin.Brivavia.OpenInterface.OI_ERROR)r.ReadUInt32();
        }
    };

    /// <summary>
    /// Groups notification messages; adds no fields.
    /// </summary>
    public class OpenInterfaceNotifyMessage : OpenInterfaceMessage
    {
    };

}

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// Login command: after the base fields it carries two counted strings, the username first and
    /// then the password.
    /// </summary>
    [ClassId(0x447002u)]
    public class OIP_Login : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {

        /// <summary>
        /// The setter accepts any value, including null; a null username makes Size and Marshal
        /// throw when they read Length.
        /// </summary>
        public string Username
        {
            get
            {
                return m_sUserName;
            }
            set
            {
                m_sUserName = value;
            }
        }

        /// <summary>
        /// The same rule holds here: the password must be non-null before Size or Marshal is
        /// called.
        /// </summary>
        public string Password
        {
            get
            {
                return m_sPassword;
            }
            set
            {
                m_sPassword = value;
            }
        }

        /// <summary>
        /// The 8 covers the two 4-byte counts; for the user "admin" and the password "pw" this
        /// gives base + 5 + 2 + 8 = base + 15.
        /// </summary>
        public override int Size => base.Size + m_sUserName.Length + m_sPassword.Length + 8;

        private string m_sUserName = string.Empty;
        private string m_sPassword = string.Empty;

        public OIP_Login() : base()
        {
        }

        /// <summary>
        /// Both arguments are stored as given, so each must be non-null before the message is sized
        /// or marshalled.
        /// </summary>
        public OIP_Login(string sUser, string sPass) : base()
        {
            m_sUserName = sUser;
            m_sPassword = sPass;
        }

        /// <summary>
        /// Each string goes out as its Length, written as an Int32, followed by its chars, which
        /// the writer encodes with its own encoding.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sUserName.Length);
            w.Write(m_sUserName.ToCharArray(), 0, m_sUserName.Length);
            w.Write(m_sPassword.Length);
            w.Write(m_sPassword.ToCharArray(), 0, m_sPassword.Length);
        }

        /// <summary>
        /// Reads the username and then the password, matching the order Marshal writes them.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sUserName = ReadCountedString(r);
            m_sPassword = ReadCountedString(r);
        }

        /// <summary>
        /// Same counted-string reader as ControlInputEventOriginator's: zero gives an empty string,
        /// a negative count throws inside ReadChars, and end of stream stops the loop early.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Call-start command: four fixed fields (priority, two flags, repeat), then five counted
    /// strings.
    /// </summary>
    [ClassId(0x447003u)]
    public class OIP_StartCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint Priority => m_priority;

        public bool Partial => m_bPartial;

        public bool LiveSpeech => m_bLiveSpeech;

        public uint Repeat => m_repeat;

        public string Routing => m_routing;

        public string StartChime => m_startChime;

        public string EndChime => m_endChime;

        public string AudioInput => m_audioInput;

        public string Messages => m_messages;

        /// <summary>
        /// The fixed part is 4 + 1 + 1 + 4 = 10 bytes, plus 20 bytes for the five string counts.
        /// With the routing "Z1" and the other strings empty, Size is base + 30 + 2 = base + 32.
        /// </summary>
        public override int Size => base.Size + 4 + 1 + 1 + 4 + 4 * 5 + m_routing.Length + m_startChime.Length + m_endChime.Length + m_audioInput.Length + m_messages.Length;

        /// <summary>
        /// The all-ones defaults and the true flags apply only to an instance built with the
        /// parameterless constructor, and they last until Unmarshal overwrites them.
        /// </summary>
        private uint m_priority = 0xFFFFFFFF;

        private bool m_bPartial = true;

        private bool m_bLiveSpeech = true;

        private uint m_repeat = 0xFFFFFFFF;

        private string m_routing = string.Empty;

        private string m_startChime = string.Empty;

        private string m_endChime = string.Empty;

        private string m_audioInput = string.Empty;

        private string m_messages = string.Empty;

        public OIP_StartCall() : base()
        {
        }

        /// <summary>
        /// The arguments come in the same order as the fields on the wire; every string argument
        /// must be non-null.
        /// </summary>
        public OIP_StartCall(uint prio, bool partial, bool livespeech, uint repeat, string routing,
            string schime, string echime, string ainput, string messages) : base()
        {
            m_priority = prio;
            m_bPartial = partial;
            m_bLiveSpeech = livespeech;
            m_repeat = repeat;
            m_routing = routing;
            m_startChime = schime;
            m_endChime = echime;
            m_audioInput = ainput;
            m_messages = messages;
        }

        /// <summary>
        /// The order is fixed: priority, partial, live speech, repeat, then routing, start chime,
        /// end chime, audio input and messages. A reader depends on this exact sequence.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_priority);
            // BinaryWriter writes a bool as one byte, which is why Size counts 1 for each flag.
            w.Write(m_bPartial);
            w.Write(m_bLiveSpeech);
            w.Write(m_repeat);
            w.Write(m_routing.Length);
            w.Write(m_routing.ToCharArray(), 0, m_routing.Length);
            w.Write(m_startChime.Length);
            w.Write(m_startChime.ToCharArray(), 0, m_startChime.Length);
            w.Write(m_endChime.Length);
            w.Write(m_endChime.ToCharArray(), 0, m_endChime.Length);
            w.Write(m_audioInput.Length);
            w.Write(m_audioInput.ToCharArray(), 0, m_audioInput.Length);
            w.Write(m_messages.Length);
            w.Write(m_messages.ToCharArray(), 0, m_messages.Length);
        }

        /// <summary>
        /// Reads the fields back in the same sequence Marshal writes them: two uint32 values with
        /// two one-byte bools between them, then the five counted strings.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_priority = r.ReadUInt32();
            m_bPartial = r.ReadBoolean();
            m_bLiveSpeech = r.ReadBoolean();
            m_repeat = r.ReadUInt32();
            m_routing = ReadCountedString(r);
            m_startChime = ReadCountedString(r);
            m_endChime = ReadCountedString(r);
            m_audioInput = ReadCountedString(r);
            m_messages = ReadCountedString(r);
        }

        /// <summary>
        /// Same chunked counted-string reader as the other classes; each copy is private to its
        /// class.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Stop command: its only payload is a 32-bit call id.
    /// </summary>
    [ClassId(0x447004u)]
    public class OIP_StopCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint CallId => m_callId;

        public override int Size => base.Size + 4;

        /// <summary>
        /// Stays 0xFFFFFFFF when the parameterless constructor is used, until Unmarshal reads a
        /// real id.
        /// </summary>
        private uint m_callId = 0xFFFFFFFF;

        public OIP_StopCall() : base()
        {
        }

        public OIP_StopCall(uint iCallId) : base()
        {
            m_callId = iCallId;
        }

        /// <summary>
        /// Writes the call id right after the base fields; Unmarshal below reads it from the same
        /// place.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_callId);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_callId = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Reuses OIP_StopCall's call-id layout without change and differs from it only by its ClassId.
    /// </summary>
    [ClassId(0x447005u)]
    public class OIP_AbortCall : Ixdalin.Brivavia.OpenInterface.OIP_StopCall
    {
        public OIP_AbortCall() :
            base()
        {
        }

        public OIP_AbortCall(uint iCallId) :
            base(iCallId)
        {
        }
    };

    /// <summary>
    /// Add-to-call command: a call id followed by a counted routing string.
    /// </summary>
    [ClassId(0x447006u)]
    public class OIP_AddToCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint CallId => m_callId;

        public string Routing => m_sRouting;

        /// <summary>
        /// 4 for the call id, 4 for the string count and one per char; for example, the routing
        /// "Z1,Z2" gives base + 13.
        /// </summary>
        public override int Size => base.Size + 4 + 4 + m_sRouting.Length;

        private uint m_callId = 0xFFFFFFFF;
        private string m_sRouting = string.Empty;

        public OIP_AddToCall() : base()
        {
        }

        /// <summary>
        /// The resources argument is stored as the routing string and must be non-null.
        /// </summary>
        public OIP_AddToCall(uint callId, string resources) : base()
        {
            m_callId = callId;
            m_sRouting = resources;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_callId);
            w.Write(m_sRouting.Length);
            w.Write(m_sRouting.ToCharArray(), 0, m_sRouting.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_callId = r.ReadUInt32();
            // Must follow the call id, because Marshal writes the id first.
            m_sRouting = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Same layout as OIP_AddToCall (call id, then counted routing) under a different ClassId.
    /// </summary>
    [ClassId(0x447007u)]
    public class OIP_RemoveFromCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint CallId => m_callId;

        public string Routing => m_sRouting;

        public override int Size => base.Size + 4 + 4 + m_sRouting.Length;

        private uint m_callId = 0xFFFFFFFF;
        private string m_sRouting = string.Empty;

        public OIP_RemoveFromCall() : base()
        {
        }

        /// <summary>
        /// As in OIP_AddToCall, the resources argument becomes the routing string.
        /// </summary>
        public OIP_RemoveFromCall(uint callId, string resources) : base()
        {
            m_callId = callId;
            m_sRouting = resources;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_callId);
            w.Write(m_sRouting.Length);
            w.Write(m_sRouting.ToCharArray(), 0, m_sRouting.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_callId = r.ReadUInt32();
            m_sRouting = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// No payload: on the wire it carries only the inherited session and sequence numbers.
    /// </summary>
    [ClassId(0x447008u)]
    public class OIP_AckAllFaults : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x447009u)]
    public class OIP_ResetAllFaults : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x44700Au)]
    public class OIP_AckEvacAlarm : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x44700Bu)]
    public class OIP_ResetEvacAlarm : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// Date-and-time command: six uint32 fields in the order year, month, day, hour, minute,
    /// second.
    /// </summary>
    [ClassId(0x44700Cu)]
    public class OIP_SetDateAndTime : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint Year => m_iYear;

        public uint Month => m_iMonth;

        public uint Day => m_iDay;

        public uint Hour => m_iHour;

        public uint Minute => m_iMinute;

        public uint Second => m_iSecond;

        /// <summary>
        /// Six 4-byte fields add 24 bytes.
        /// </summary>
        public override int Size => base.Size + 4 + 4 + 4 + 4 + 4 + 4;

        /// <summary>
        /// The parameterless constructor leaves every component at 0xFFFFFFFF until Unmarshal runs.
        /// </summary>
        private uint m_iYear = 0xFFFFFFFF;
        private uint m_iMonth = 0xFFFFFFFF;
        private uint m_iDay = 0xFFFFFFFF;
        private uint m_iHour = 0xFFFFFFFF;
        private uint m_iMinute = 0xFFFFFFFF;
        private uint m_iSecond = 0xFFFFFFFF;

        public OIP_SetDateAndTime() : base()
        {
        }

        /// <summary>
        /// Values are stored without range checks, so a month of 13 is marshalled exactly as given.
        /// </summary>
        public OIP_SetDateAndTime(uint year, uint month, uint day, uint hour, uint minute, uint second) : base()
        {
            m_iYear = year;
            m_iMonth = month;
            m_iDay = day;
            m_iHour = hour;
            m_iMinute = minute;
            m_iSecond = second;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_iYear);
            w.Write(m_iMonth);
            w.Write(m_iDay);
            w.Write(m_iHour);
            w.Write(m_iMinute);
            w.Write(m_iSecond);
        }

        /// <summary>
        /// Reads the six values in the same order Marshal writes them, from year down to second.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_iYear = r.ReadUInt32();
            m_iMonth = r.ReadUInt32();
            m_iDay = r.ReadUInt32();
            m_iHour = r.ReadUInt32();
            m_iMinute = r.ReadUInt32();
            m_iSecond = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Alarm subscription command: an alarm type and a subscribe flag.
    /// </summary>
    [ClassId(0x44700Du)]
    public class OIP_SetSubscriptionAlarm : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Has no initializer, so the parameterless constructor leaves it at the enum's zero value.
        /// </summary>
        private TOIAlarmType m_alarmType;
        public TOIAlarmType AlarmType => m_alarmType;

        public bool Subscription => m_bSubscription;

        /// <summary>
        /// 4 bytes for the alarm type and 1 byte for the flag.
        /// </summary>
        public override int Size => base.Size + 4 + 1;

        private bool m_bSubscription = true;

        public OIP_SetSubscriptionAlarm() : base()
        {
        }

        public OIP_SetSubscriptionAlarm(TOIAlarmType alarm, bool bSub) : base()
        {
            m_alarmType = alarm;
            m_bSubscription = bSub;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            // Casting to int selects the 4-byte overload, which keeps Marshal consistent with
            // Size.
            w.Write((int)m_alarmType);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            // The value read is cast straight to the enum, so undeclared values are kept as they
            // are.
            m_alarmType = (TOIAlarmType)r.ReadInt32();
            m_bSubscription = r.ReadBoolean();
        }
    };

    /// <summary>
    /// Resource subscription command: a counted resources string followed by the subscribe flag.
    /// </summary>
    [ClassId(0x44700Eu)]
    public class OIP_SetSubscriptionResources : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Resources => m_sResources;

        public bool Subscription => m_bSubscription;

        /// <summary>
        /// For the resources "all", Size is base + 4 + 3 + 1 = base + 8.
        /// </summary>
        public override int Size => base.Size + 4 + m_sResources.Length + 1;

        private string m_sResources = string.Empty;

        private bool m_bSubscription = true;

        public OIP_SetSubscriptionResources() : base()
        {
        }

        public OIP_SetSubscriptionResources(string sRes, bool bSub) : base()
        {
            m_sResources = sRes;
            m_bSubscription = bSub;
        }

        /// <summary>
        /// The string comes before the flag, and Unmarshal reads them in that order.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sResources = ReadCountedString(r);
            m_bSubscription = r.ReadBoolean();
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x44700Fu)]
    public class OIP_GetNcoVersion : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// Volume-increment command: a single counted resources string.
    /// </summary>
    [ClassId(0x447010u)]
    public class OIP_IncrementBgmVolume : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Resources => m_sResources;

        /// <summary>
        /// 4 for the count plus one per char.
        /// </summary>
        public override int Size => base.Size + 4 + m_sResources.Length;

        private string m_sResources = string.Empty;

        public OIP_IncrementBgmVolume() : base()
        {
        }

        public OIP_IncrementBgmVolume(string sRes) : base()
        {
            m_sResources = sRes;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sResources = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Inherits the increment command's single-string layout and differs only by its ClassId.
    /// </summary>
    [ClassId(0x447011u)]
    public class OIP_DecrementBgmVolume : Ixdalin.Brivavia.OpenInterface.OIP_IncrementBgmVolume
    {
        public OIP_DecrementBgmVolume() : base()
        {
        }

        public OIP_DecrementBgmVolume(string sRes) : base(sRes)
        {
        }
    };

    /// <summary>
    /// Volume-set command: a signed 32-bit volume followed by a counted resources string.
    /// </summary>
    [ClassId(0x447012u)]
    public class OIP_SetBgmVolume : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Signed, so negative volumes are written and read unchanged.
        /// </summary>
        public int Volume => m_iVolume;

        /// <summary>
        /// Returns the resources string, which is the same field that Marshal writes.
        /// </summary>
        public string Routing => m_sResources;

        public override int Size => base.Size + 4 + 4 + m_sResources.Length;

        /// <summary>
        /// int.MaxValue applies only until the constructor with arguments or Unmarshal sets a real
        /// volume.
        /// </summary>
        private int m_iVolume = 0x7FFFFFFF;
        private string m_sResources = string.Empty;

        public OIP_SetBgmVolume() : base()
        {
        }

        public OIP_SetBgmVolume(int vol, string res) : base()
        {
            m_iVolume = vol;
            m_sResources = res;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_iVolume);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
        }

        /// <summary>
        /// The volume is read before the string, matching the order Marshal writes them.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_iVolume = r.ReadInt32();
            m_sResources = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Routing command: a counted channel string followed by a counted resources string.
    /// </summary>
    [ClassId(0x447013u)]
    public class OIP_AddBgmRouting : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Channel => m_sChannel;

        public string Resources => m_sResources;

        /// <summary>
        /// Two counts and both lengths; the channel "BGM1" with the resources "Z1,Z2" gives base +
        /// 4 + 4 + 4 + 5 = base + 17.
        /// </summary>
        public override int Size => base.Size + 4 + m_sChannel.Length + 4 + m_sResources.Length;

        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public OIP_AddBgmRouting() : base()
        {
        }

        public OIP_AddBgmRouting(string channel, string sRes) : base()
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }

        /// <summary>
        /// The channel is written before the resources; swapping the order would change how a
        /// receiver reads both strings.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sChannel.Length);
            w.Write(m_sChannel.ToCharArray(), 0, m_sChannel.Length);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = ReadCountedString(r);
            m_sResources = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Same two-string layout as OIP_AddBgmRouting under its own ClassId.
    /// </summary>
    [ClassId(0x447014u)]
    public class OIP_RemoveBgmRouting : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Channel => m_sChannel;

        public string Resources => m_sResources;

        public override int Size => base.Size + 4 + m_sChannel.Length + 4 + m_sResources.Length;

        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public OIP_RemoveBgmRouting() : base()
        {
        }

        public OIP_RemoveBgmRouting(string channel, string sRes) : base()
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sChannel.Length);
            w.Write(m_sChannel.ToCharArray(), 0, m_sChannel.Length);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = ReadCountedString(r);
            m_sResources = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Same two-string layout (channel, then resources) as the other routing commands.
    /// </summary>
    [ClassId(0x447015u)]
    public class OIP_SetBgmRouting : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Channel => m_sChannel;

        public string Resources => m_sResources;

        public override int Size => base.Size + 4 + m_sChannel.Length + 4 + m_sResources.Length;

        private string m_sChannel = string.Empty;
        private string m_sResources = string.Empty;

        public OIP_SetBgmRouting() : base()
        {
        }

        public OIP_SetBgmRouting(string channel, string sRes) : base()
        {
            m_sChannel = channel;
            m_sResources = sRes;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sChannel.Length);
            w.Write(m_sChannel.ToCharArray(), 0, m_sChannel.Length);
            w.Write(m_sResources.Length);
            w.Write(m_sResources.ToCharArray(), 0, m_sResources.Length);
        }

        /// <summary>
        /// Reads the channel first, then the resources.
        /// </summary>
        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sChannel = ReadCountedString(r);
            m_sResources = ReadCountedString(r);
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Routing subscription command: a counted channel string followed by the subscribe flag.
    /// </summary>
    [ClassId(0x447016u)]
    public class OIP_SetSubscriptionBGMRouting : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string Channel => m_channel;

        public bool Subscription => m_bSubscription;

        /// <summary>
        /// 4 for the count, one per char, and 1 for the flag; the channel "BGM1" gives base + 9.
        /// </summary>
        public override int Size => base.Size + 4 + m_channel.Length + 1;


        private string m_channel = string.Empty;

        /// <summary>
        /// Defaults to true, which only matters for the parameterless constructor before Unmarshal
        /// runs.
        /// </summary>
        private bool m_bSubscription = true;

        public OIP_SetSubscriptionBGMRouting() : base()
        {
        }

        public OIP_SetSubscriptionBGMRouting(string channel, bool bSub) : base()
        {
            m_channel = channel;
            m_bSubscription = bSub;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_channel.Length);
            w.Write(m_channel.ToCharArray(), 0, m_channel.Length);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_channel = ReadCountedString(r);
            m_bSubscription = r.ReadBoolean();
        }

        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Fault report command: its payload is a single counted description string.
    /// </summary>
    [ClassId(0x447017u)]
    public class OIP_ReportFault : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        /// <summary>
        /// Null after the parameterless constructor until Unmarshal assigns it, so Size and Marshal
        /// need either Unmarshal or the constructor with a string first.
        /// </summary>
        private string m_sFaultDescription;
        public string FaultDescription => m_sFaultDescription;

        /// <summary>
        /// One per char plus 4 for the count; the description "fan" gives base + 7.
        /// </summary>
        public override int Size => base.Size + m_sFaultDescription.Length + 4;

        public OIP_ReportFault() : base()
        {
        }

        public OIP_ReportFault(string fault) : base()
        {
            m_sFaultDescription = fault;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sFaultDescription.Length);
            w.Write(m_sFaultDescription.ToCharArray(), 0, m_sFaultDescription.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sFaultDescription = ReadCountedString(r);
        }

        /// <summary>
        /// The same chunked reader; a declared count larger than the remaining stream yields only
        /// the chars that are present.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Fault-resolve command: a 32-bit event id.
    /// </summary>
    [ClassId(0x447018u)]
    public class OIP_ResolveFault : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        /// <summary>
        /// No initializer, so it is 0 after the parameterless constructor.
        /// </summary>
        private uint m_uEventId;
        public uint EventId => m_uEventId;

        public override int Size => base.Size + 4;

        public OIP_ResolveFault() : base()
        {
        }

        public OIP_ResolveFault(uint eventId) : base()
        {
            m_uEventId = eventId;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uEventId);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Fault-acknowledge command with the same single event-id layout.
    /// </summary>
    [ClassId(0x447019u)]
    public class OIP_AckFault : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        private uint m_uEventId;
        public uint EventId => m_uEventId;

        public override int Size => base.Size + 4;

        public OIP_AckFault() : base()
        {
        }

        public OIP_AckFault(uint eventId) : base()
        {
            m_uEventId = eventId;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uEventId);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Fault-reset command with the same single event-id layout.
    /// </summary>
    [ClassId(0x44701Au)]
    public class OIP_ResetFault : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        private uint m_uEventId;
        public uint EventId => m_uEventId;

        public override int Size => base.Size + 4;

        public OIP_ResetFault() : base()
        {
        }

        public OIP_ResetFault(uint eventId) : base()
        {
            m_uEventId = eventId;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_uEventId);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_uEventId = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Event subscription command: a diagnostic event group, written as an int, and a subscribe
    /// flag.
    /// </summary>
    [ClassId(0x44701Bu)]
    public class OIP_SetSubscriptionEvents : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        private TOIDiagEventGroup m_diagEventGroup;
        /// <summary>
        /// Unlike the other subscription messages, this flag has no initializer and so defaults to
        /// false after the parameterless constructor.
        /// </summary>
        private bool m_bSubscription;

        public TOIDiagEventGroup DiagEventGroup => m_diagEventGroup;

        public bool Subscription => m_bSubscription;

        /// <summary>
        /// 4 bytes for the group and 1 for the flag.
        /// </summary>
        public override int Size => base.Size + 4 + 1;

        public OIP_SetSubscriptionEvents() : base()
        {
        }

        public OIP_SetSubscriptionEvents(TOIDiagEventGroup group, bool bSubscribe) :
            base()
        {
            m_diagEventGroup = group;
            m_bSubscription = bSubscribe;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write((int)m_diagEventGroup);
            w.Write(m_bSubscription);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            // The group is read as a raw int and cast without validation, and then the flag byte
            // is read.
            m_diagEventGroup = (Ixdalin.Brivavia.OpenInterface.TOIDiagEventGroup)r.ReadInt32();
            m_bSubscription = r.ReadBoolean();
        }
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x447027u)]
    public class OIP_KeepAlive : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// Create-call command with the same wire layout as OIP_StartCall: four fixed fields, then five
    /// counted strings.
    /// </summary>
    [ClassId(0x447028u)]
    public class OIP_CreateCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint Priority => m_priority;

        public bool Partial => m_bPartial;

        public bool LiveSpeech => m_bLiveSpeech;

        public uint Repeat => m_repeat;

        public string Routing => m_routing;

        public string StartChime => m_startChime;

        public string EndChime => m_endChime;

        public string AudioInput => m_audioInput;

        public string Messages => m_messages;

        /// <summary>
        /// Groups its terms differently but gives the same total as OIP_StartCall: 8 for priority
        /// and repeat, 2 for the flags and 20 for the string counts, plus the five lengths.
        /// </summary>
        public override int Size => base.Size + 8 + 2 + m_routing.Length + m_startChime.Length + m_endChime.Length + m_audioInput.Length + m_messages.Length + 4 * 5;

        private uint m_priority = 0xFFFFFFFF;

        private bool m_bPartial = true;

        private bool m_bLiveSpeech = true;

        private uint m_repeat = 0xFFFFFFFF;

        private string m_routing = string.Empty;

        private string m_startChime = string.Empty;

        private string m_endChime = string.Empty;

        private string m_audioInput = string.Empty;

        private string m_messages = string.Empty;

        public OIP_CreateCall() : base()
        {
        }

        /// <summary>
        /// The argument order differs from the wire order; Marshal still writes priority, partial,
        /// live speech, repeat and then the strings in their fixed sequence.
        /// </summary>
        public OIP_CreateCall(string sRouting, uint priority, bool bPartial, string sStartChime, string sEndChime, bool bLiveSpeech, string sAudioInput, string sMessages, uint repeat) : base()
        {
            m_priority = priority;
            m_bPartial = bPartial;
            m_bLiveSpeech = bLiveSpeech;
            m_repeat = repeat;
            m_routing = sRouting;
            m_startChime = sStartChime;
            m_endChime = sEndChime;
            m_audioInput = sAudioInput;
            m_messages = sMessages;
        }

        /// <summary>
        /// The same write sequence as OIP_StartCall.Marshal, so the two messages differ on the wire
        /// only by whatever the base writes for their ClassIds.
        /// </summary>
        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_priority);
            w.Write(m_bPartial);
            w.Write(m_bLiveSpeech);
            w.Write(m_repeat);
            w.Write(m_routing.Length);
            w.Write(m_routing.ToCharArray(), 0, m_routing.Length);
            w.Write(m_startChime.Length);
            w.Write(m_startChime.ToCharArray(), 0, m_startChime.Length);
            w.Write(m_endChime.Length);
            w.Write(m_endChime.ToCharArray(), 0, m_endChime.Length);
            w.Write(m_audioInput.Length);
            w.Write(m_audioInput.ToCharArray(), 0, m_audioInput.Length);
            w.Write(m_messages.Length);
            w.Write(m_messages.ToCharArray(), 0, m_messages.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_priority = r.ReadUInt32();
            m_bPartial = r.ReadBoolean();
            m_bLiveSpeech = r.ReadBoolean();
            m_repeat = r.ReadUInt32();
            m_routing = ReadCountedString(r);
            m_startChime = ReadCountedString(r);
            m_endChime = ReadCountedString(r);
            m_audioInput = ReadCountedString(r);
            m_messages = ReadCountedString(r);
        }

        /// <summary>
        /// The same reader as the other classes; each of the five strings consumes its own count
        /// prefix in turn.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// Command that carries one 32-bit call id, with the same layout as OIP_StopCall but a
    /// different base class path and ClassId.
    /// </summary>
    [ClassId(0x447029u)]
    public class OIP_StartCreatedCall : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public uint CallId => m_callId;

        public override int Size => base.Size + 4;

        /// <summary>
        /// 0xFFFFFFFF until a constructor with an id or Unmarshal sets it.
        /// </summary>
        private uint m_callId = 0xFFFFFFFF;

        public OIP_StartCreatedCall() : base()
        {
        }

        public OIP_StartCreatedCall(uint callid) : base()
        {
            m_callId = callid;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_callId);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_callId = r.ReadUInt32();
        }
    };

    /// <summary>
    /// Zone-name query: a single counted zone-group name string.
    /// </summary>
    [ClassId(0x44702Au)]
    public class OIP_GetZoneNames : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
        public string ZoneGroupName => m_sZoneGroupName;

        public override int Size => base.Size + 4 + m_sZoneGroupName.Length;

        private string m_sZoneGroupName = string.Empty;

        /// <summary>
        /// Sets the field to an empty string again after its initializer, so Size and Marshal work
        /// without any further setup, writing a zero count.
        /// </summary>
        public OIP_GetZoneNames() : base()
        {
            m_sZoneGroupName = string.Empty;
        }

        /// <summary>
        /// The name is stored as given and must be non-null.
        /// </summary>
        public OIP_GetZoneNames(string zonegroupname) : base()
        {
            m_sZoneGroupName = zonegroupname;
        }

        public override void Marshal(System.IO.BinaryWriter w)
        {
            base.Marshal(w);
            w.Write(m_sZoneGroupName.Length);
            w.Write(m_sZoneGroupName.ToCharArray(), 0, m_sZoneGroupName.Length);
        }

        public override void Unmarshal(System.IO.BinaryReader r)
        {
            base.Unmarshal(r);
            m_sZoneGroupName = ReadCountedString(r);
        }

        /// <summary>
        /// A zero count, which is what an empty name is written as, reads back as an empty string
        /// through the ReadChars(0) branch.
        /// </summary>
        private static string ReadCountedString(System.IO.BinaryReader r)
        {
            int count = r.ReadInt32();
            if (count <= 0)
            {
                return new string(r.ReadChars(count));
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            while (sb.Length < count)
            {
                char[] chunk = r.ReadChars(Math.Min(count - sb.Length, 4096));
                if (chunk.Length == 0)
                {
                    break;
                }
                sb.Append(chunk);
            }
            return sb.ToString();
        }
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x44702Bu)]
    public class OIP_GetZoneGroupNames : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };

    /// <summary>
    /// No payload beyond the session and sequence numbers.
    /// </summary>
    [ClassId(0x44702Cu)]
    public class OIP_GetMessageNames : Ixdalin.Brivavia.OpenInterface.OpenInterfaceCommandMessage
    {
    };
}
