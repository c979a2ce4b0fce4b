using System;
using System.IO;

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// Common head of every diagnostic event, read in a fixed order after the base part. It holds
    /// group, id, state, four timestamps and four originators.
    /// </summary>
    public class DiagEvent : OpenInterfaceClassMarshaller
    {
        #region Private Members
        /// <summary>	The diag event group </summary>
        private TOIDiagEventGroup m_diagEventGroup;
        /// <summary>	The u diag event identifier </summary>
        private uint m_uDiagEventId;
        /// <summary>	State of the diag event </summary>
        private TOIDiagEventState m_diagEventState;
        /// <summary>	The add time </summary>
        private DateTime m_tAddTime;
        /// <summary>	The acknowledge time </summary>
        private DateTime m_tAcknowledgeTime;
        /// <summary>	The resolve time </summary>
        private DateTime m_tResolveTime;
        /// <summary>	The reset time </summary>
        private DateTime m_tResetTime;
        /// <summary>	The add event originator </summary>
        private EventOriginator m_addEventOriginator;
        /// <summary>	The acknowledge event originator </summary>
        private EventOriginator m_acknowledgeEventOriginator;
        /// <summary>	The resolve event originator </summary>
        private EventOriginator m_resolveEventOriginator;
        /// <summary>	The reset event originator </summary>
        private EventOriginator m_resetEventOriginator;
        #endregion

        #region Public Members

        /// <summary>
        /// Gets the diag event group.
        /// </summary>
        /// <value>
        /// The diag event group.
        /// </value>
        public TOIDiagEventGroup EventGroup
        {
            get
            {
                return m_diagEventGroup;
            }
        }

        /// <summary>
        /// Gets the diag event Id.
        /// </summary>
        /// <value>
        /// The diag event identifier.
        /// </value>
        public uint EventId
        {
            get
            {
                return m_uDiagEventId;
            }
        }

        /// <summary>
        /// Gets the state of the diag event.
        /// </summary>
        /// <value>
        /// The state of the diag event.
        /// </value>
        public TOIDiagEventState EventState
        {
            get
            {
                return m_diagEventState;
            }
        }


        /// <summary>
        /// Gets the add time stamp.
        /// </summary>
        /// <value>
        /// The add time stamp.
        /// </value>
        public DateTime AddTimeStamp
        {
            get
            {
                return m_tAddTime;
            }
        }


        /// <summary>
        /// Gets the acknowledge time stamp.
        /// </summary>
        /// <value>
        /// The acknowledge time stamp.
        /// </value>
        public DateTime AcknowledgeTimeStamp
        {
            get
            {
                return m_tAcknowledgeTime;
            }
        }


        /// <summary>
        /// Gets the resolve time stamp.
        /// </summary>
        /// <value>
        /// The resolve time stamp.
        /// </value>
        public DateTime ResolveTimeStamp
        {
            get
            {
                return m_tResolveTime;
            }
        }

        /// <summary>
        /// Gets the reset time stamp.
        /// </summary>
        /// <value>
        /// The reset time stamp.
        /// </value>
        public DateTime ResetTimeStamp
        {
            get
            {
                return m_tResetTime;
            }
        }


        /// <summary>
        /// Gets the add event originator.
        /// </summary>
        /// <value>
        /// The add event originator.
        /// </value>
        public EventOriginator AddEventOriginator
        {
            get
            {
                return m_addEventOriginator;
            }
        }


        /// <summary>
        /// Gets the acknowledge event originator.
        /// </summary>
        /// <value>
        /// The acknowledge event originator.
        /// </value>
        public EventOriginator AcknowledgeEventOriginator
        {
            get
            {
                return m_acknowledgeEventOriginator;
            }
        }


        /// <summary>
        /// Gets the resolve event originator.
        /// </summary>
        /// <value>
        /// The resolve event originator.
        /// </value>
        public EventOriginator ResolveEventOriginator
        {
            get
            {
                return m_resolveEventOriginator;
            }
        }


        /// <summary>
        /// Gets the reset event originator.
        /// </summary>
        /// <value>
        /// The reset event originator.
        /// </value>
        public EventOriginator ResetEventOriginator
        {
            get
            {
                return m_resetEventOriginator;
            }
        }

        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // 7 * 4 covers group, id, state and the four timestamps. The originators add their
                // own sizes, so all four must be non-null, which needs Unmarshal to have run.
                return superSize + 7 * 4 + this.m_addEventOriginator.Size + this.m_acknowledgeEventOriginator.Size + this.m_resolveEventOriginator.Size + this.m_resetEventOriginator.Size;
            }
        }
        #endregion
        #region Public Functions

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r"> a BinaryReader containing raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            // Base fields come first on the wire. Every subclass also calls base.Unmarshal before
            // reading its own fields, so the read order follows the layout.
            base.Unmarshal(r);

            // Group and state are signed 32-bit values cast to their enums. Values outside the
            // enum are kept as plain numbers.
            this.m_diagEventGroup = (TOIDiagEventGroup)r.ReadInt32();
            this.m_uDiagEventId = r.ReadUInt32();
            this.m_diagEventState = (TOIDiagEventState)r.ReadInt32();
            // Timestamps are unsigned seconds added to DateTime(1970, 1, 1) with kind Unspecified.
            // A value of 0 yields that base itself and 86400 one day later.
            this.m_tAddTime = new DateTime(1970, 1, 1).AddSeconds((double)r.ReadUInt32());
            this.m_tAcknowledgeTime = new DateTime(1970, 1, 1).AddSeconds((double)r.ReadUInt32());
            this.m_tResolveTime = new DateTime(1970, 1, 1).AddSeconds((double)r.ReadUInt32());
            this.m_tResetTime = new DateTime(1970, 1, 1).AddSeconds((double)r.ReadUInt32());
            // C# evaluates arguments left to right, so the first UInt32 read becomes the first
            // GetMessage argument. The originator body is read after both. "as" yields null for
            // anything that is not an EventOriginator.
            this.m_addEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            this.m_acknowledgeEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            this.m_resolveEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            this.m_resetEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
        }
        #endregion
    }

    /// <summary>
    /// Events with no fields of their own use the DiagEvent layout unchanged. Subclasses that add
    /// fields read them after it.
    /// </summary>
    public class GeneralEvent : DiagEvent
    {
    }

    /// <summary>
    /// Adds nothing to the layout, so only the class id sets it apart.
    /// </summary>
    [ClassIdAttribute(4616708u)]
    public class DET_EvacAcknowledge : GeneralEvent
    {
    }

    [ClassIdAttribute(4616709u)]
    public class DET_EvacReset : GeneralEvent
    {
    }

    [ClassIdAttribute(4616710u)]
    public class DET_EvacSet : GeneralEvent
    {
    }

    /// <summary>
    /// After the general fields come a length-prefixed spare name and a four-byte serial number.
    /// </summary>
    [ClassIdAttribute(4616706u)]
    public class DET_BoosterSpareSwitch : GeneralEvent
    {
        /// <summary>	Name of the spare </summary>
        private String m_sSpareName;
        /// <summary>	Serial number of the spare </summary>
        private UInt32 m_uSpareSerialNumber;

        /// <summary>
        /// Gets the Name of the Spare
        /// </summary>
        /// <value>
        /// Name of the Spare
        /// </value>
        public String Sparename 
        { 
            get 
            {
                return m_sSpareName;
            } 
        }

        /// <summary>
        /// Gets the Serial Number of the Spare
        /// </summary>
        /// <value>
        /// Serial Number of the Spare
        /// </value>
        public UInt32 SpareSerialNumber 
        { 
            get 
            {
                return m_uSpareSerialNumber;
            } 
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // The two four-byte fields are the name's length prefix and the serial number. The
                // name counts one byte per character, so Size equals the bytes read only for
                // single-byte characters.
                return superSize + 2 * 4 + m_sSpareName.Length;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            // Name before serial number. Swapping these two reads would misread both.
            m_sSpareName = ReadPrefixedChars(r);

            m_uSpareSerialNumber = r.ReadUInt32();
        }

        /// <summary>
        /// Reads an Int32 character count, then that many characters using the reader's encoding.
        /// </summary>
        private static string ReadPrefixedChars(BinaryReader r)
        {
            int length = r.ReadInt32();
            Stream stream = r.BaseStream;
            // On a seekable stream, a count above the remaining bytes cannot be met, since each
            // character needs at least one byte, so it fails before allocating. Zero and negative
            // counts skip this check.
            if (length > 0 && stream.CanSeek && length > stream.Length - stream.Position)
            {
                throw new EndOfStreamException();
            }
            // A negative count makes ReadChars throw ArgumentOutOfRangeException. On a
            // non-seekable stream, fewer characters come back if the stream ends early.
            return new string(r.ReadChars(length));
        }
    }

    /// <summary>
    /// The event is used for both the DET_BoosterSpareSwitch and the DET_BoosterSpareSwitchReturn
    /// </summary>
    [ClassIdAttribute(4616707u)]
    public class DET_BoosterSpareSwitchReturn : DET_BoosterSpareSwitch
    {
    }

    [ClassIdAttribute(4616711u)]
    public class DET_MostHalfPowerModeStart : GeneralEvent
    {
    }

    [ClassIdAttribute(4616712u)]
    public class DET_MostHalfPowerModeEnd : GeneralEvent
    {
    }

    [ClassIdAttribute(4616713u)]
    public class DET_NCStartup : GeneralEvent
    {
    }

    [ClassIdAttribute(4616714u)]
    public class DET_OpenInterfaceConnect : GeneralEvent
    {
    }

    [ClassIdAttribute(4616726u)]
    public class DET_OpenInterfaceConnectFailed : GeneralEvent
    {
    }

    [ClassIdAttribute(4616715u)]
    public class DET_OpenInterfaceDisconnect : GeneralEvent
    {
    }

    [ClassIdAttribute(4616718u)]
    public class DET_UnitConnect : GeneralEvent
    {
    }

    [ClassIdAttribute(4616719u)]
    public class DET_CallLoggingSuspended : GeneralEvent
    {
    }

    [ClassIdAttribute(4616720u)]
    public class DET_CallLoggingResumed : GeneralEvent
    {
    }

    /// <summary>
    /// Like DET_BoosterSpareSwitch but without the serial number, so only the name follows the
    /// general fields.
    /// </summary>
    [ClassIdAttribute(4616721u)]
    public class DET_BoosterSpareSwitch2 : GeneralEvent
    {
        /// <summary>	Name of the spare </summary>
        private String m_sSpareName;

        /// <summary>
        /// Gets the Name of the Spare
        /// </summary>
        /// <value>
        /// Name of the Spare
        /// </value>
        public String Sparename
        {
            get
            {
                return m_sSpareName;
            }
        }

        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // The 4 is the name's length prefix. The name adds one byte per character.
                return superSize + 4 + m_sSpareName.Length;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sSpareName = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters. A count above the remaining bytes of a seekable stream
        /// throws EndOfStreamException.
        /// </summary>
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

    /// <summary>
    /// The event is used for both the DET_BoosterSpareSwitch2 and the DET_BoosterSpareSwitchReturn2
    /// </summary>
    [ClassIdAttribute(4616722u)]
    public class DET_BoosterSpareSwitchReturn2 : DET_BoosterSpareSwitch2
    {
    }

    [ClassIdAttribute(4616723u)]
    public class DET_UserLogIn : GeneralEvent
    {
    }

    [ClassIdAttribute(4616724u)]
    public class DET_UserLogOut : GeneralEvent
    {
    }

    [ClassIdAttribute(4616725u)]
    public class DET_UserLogInFailed : GeneralEvent
    {
    }

    [ClassIdAttribute(4616727u)]
    public class DET_BackupPowerModeStart : GeneralEvent
    {
    }

    [ClassIdAttribute(4616728u)]
    public class DET_BackupPowerModeEnd : GeneralEvent
    {
    }

    /// <summary>
    /// Adds a four-byte call id after the DiagEvent fields. Each call event reads it before its own
    /// fields.
    /// </summary>
    public class CallEvent : DiagEvent
    {
        /// <summary>	Identifier for the call </summary>
        private UInt32 m_callId;

        /// <summary>
        /// Gets the Call Id
        /// </summary>
        /// <value>
        /// Call Id
        /// </value>
        public UInt32 CallId
        {
            get
            {
                return m_callId;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_callId = r.ReadUInt32();
        }
    }

    /// <summary>
    /// Removed list first, then added list, each length-prefixed.
    /// </summary>
    [ClassIdAttribute(4616453u)]
    public class DET_CallChangeResourceV2 : CallEvent
    {
        /// <summary>	A list of resources that have been removed </summary>
        private String m_sRemovedResources;
        /// <summary>	A list of resources that have been Added </summary>
        private String m_sAddedResources;

        /// <summary>
        /// Gets the removed resources
        /// </summary>
        /// <value>
        /// The removed resources list
        /// </value>
        public String Removed
        {
            get
            {
                return m_sRemovedResources;
            }
        }

        /// <summary>
        /// Gets the added resources.
        /// </summary>
        /// <value>
        /// The added resources list
        /// </value>
        public String Added
        {
            get
            {
                return m_sAddedResources;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // Two length prefixes of four bytes, plus one byte per character of each list.
                return superSize + 2 * 4 + m_sRemovedResources.Length + m_sAddedResources.Length;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sRemovedResources = ReadPrefixedChars(r);
            m_sAddedResources = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 character count then characters. The seekable-stream check rejects counts above
        /// the remaining bytes.
        /// </summary>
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

    [ClassIdAttribute(4616454u)]
    public class DET_CallEndV2 : CallEvent
    {
        /// <summary>	State at which call was stopped </summary>
        private TOICallState m_stateCompleted;
        /// <summary>	Informs whether the call was aborted or has ended smoothly </summary>
        private bool m_bAborted;
        /// <summary>	Reason why the call was stopped </summary>
        private TOICallStopReason m_stopReason;
        /// <summary>
        /// not used in practice; only marshalled to keep alignment
        /// </summary>
        private UInt32 m_reserved;

        /// <summary>
        /// Gets the state completed
        /// </summary>
        /// <value>
        /// The state completed enum
        /// </value>
        public TOICallState StateCompleted
        {
            get
            {
                return m_stateCompleted;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the call was aborted
        /// </summary>
        /// <value>
        /// The aborted flag
        /// </value>
        public bool Aborted
        {
            get
            {
                return m_bAborted;
            }
        }

        /// <summary>
        /// Gets the stop reason
        /// </summary>
        /// <value>
        /// The stop reason
        /// </value>
        public TOICallStopReason StopReason
        {
            get
            {
                return m_stopReason;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // 13 bytes: state, a one-byte aborted flag, stop reason and the reserved word.
                return superSize + sizeof(UInt32) + 1 + 4 + 4;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_stateCompleted = (TOICallState)r.ReadUInt32();

            // ReadBoolean consumes exactly one byte, and any nonzero value reads as true.
            m_bAborted = r.ReadBoolean();

            m_stopReason = (TOICallStopReason)r.ReadUInt32();

            // The reserved word must still be consumed so the stream position matches Size.
            m_reserved = r.ReadUInt32();
        }
	}

    /// <summary>
    /// Call start details. The field order in Unmarshal is the wire layout and must not be
    /// rearranged.
    /// </summary>
    [ClassIdAttribute(4616455u)]
    public class DET_CallStartDiagEventV2 : CallEvent
    {
        /// <summary>	(Obsolete)
        ///String specifying an audio input </summary>
        private String m_sAudioInput;
        /// <summary>	Endchime sound </summary>
        private String m_sEndChime;
        /// <summary>	true if live speech </summary>
        private bool m_bLiveSpeech;
        /// <summary>	String with all the message names to be announced </summary>
        private String m_sMessageNames;
        /// <summary>	The output names </summary>
        private String m_sOutputNames;
        /// <summary>	The priority </summary>
        private UInt32 m_uPriority;
        /// <summary>	Start chime </summary>
        private String m_sStartChime;
        /// <summary>	Repeat announcement of the complete message </summary>
        private UInt32 m_uMessageRepeat;
        /// <summary>	Macro name </summary>
        private String m_sMacroName;
        /// <summary>	Id of a started call </summary>		
        /// <remarks>
        /// by marshalling this id with a cancelcall or remote stop command a started call can be stopped.
        /// </remarks>
        private UInt32 m_uOriginalCallId;
        /// <summary>	Handling type of call </summary>
        private TOICallOutputHandling m_uOutputHandling;
        /// <summary>	Timing value (immediate, optimized or abort) </summary>
        private TOICallTiming m_uTiming;
        /// <summary>
        /// not used in practice; only marshalled to keep alignment
        /// </summary>
        private UInt32 m_reserved;

        /// <summary>
        /// Gets the audio input.
        /// </summary>
        /// <value>
        /// The audio input.
        /// </value>
        public String AudioInput
        {
            get
            {
                return m_sAudioInput;
            }
        }


        /// <summary>
        /// Gets the end chime.
        /// </summary>
        /// <value>
        /// The end chime.
        /// </value>
        public String EndChime
        {
            get
            {
                return m_sEndChime;
            }
        }


        /// <summary>
        /// Gets the live messages list
        /// </summary>
        /// <value>
        /// Flag <see langword="true"/> to indicate that speech messages are contained in the messages list.
        /// </value>
        public bool LiveSpeech
        {
            get
            {
                return m_bLiveSpeech;
            }
        }


        /// <summary>
        /// Gets the message names
        /// </summary>
        /// <value>
        /// A list containing the names of the messages.
        /// </value>
        public String MessageNames
        {
            get
            {
                return m_sMessageNames;
            }
        }


        /// <summary>
        /// Gets the output names
        /// </summary>
        /// <value>
        /// A list containing the output names.
        /// </value>
        public String OutputNames
        {
            get
            {
                return m_sOutputNames;
            }
        }


        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public UInt32 Priority
        {
            get
            {
                return m_uPriority;
            }
        }


        /// <summary>
        /// Gets the start chime.
        /// </summary>
        /// <value>
        /// The start chime.
        /// </value>
        public String StartChime
        {
            get
            {
                return m_sStartChime;
            }
        }


        /// <summary>
        /// Gets the number of times the message is repeated
        /// </summary>
        /// <value>
        /// The number of times the message is repeated
        /// </value>
        public UInt32 MessageRepeat
        {
            get
            {
                return m_uMessageRepeat;
            }
        }

        /// <summary>
        /// Gets the macro name.
        /// </summary>
        /// <value>
        /// The macro name.
        /// </value>
        public String MacroName
        {
            get
            {
                return m_sMacroName;
            }
        }

        /// <summary>
        /// Gets the original call id.
        /// </summary>
        /// <value>
        /// The original call id.
        /// </value>
        public UInt32 OriginalCallId
        {
            get
            {
                return m_uOriginalCallId;
            }
        }

        /// <summary>
        /// Gets the output handling.
        /// </summary>
        /// <value>
        /// The output handling.
        /// </value>
        public TOICallOutputHandling OutputHandling
        {
            get
            {
                return m_uOutputHandling;
            }
        }


        /// <summary>
        /// Gets the timing.
        /// </summary>
        /// <value>
        /// The timing.
        /// </value>
        public TOICallTiming CallTiming
        {
            get
            {
                return m_uTiming;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // Twelve four-byte fields (six string prefixes and six numbers) plus the one-byte
                // flag make 49 bytes. The strings add their lengths, so all-empty strings give
                // base + 49.
                return superSize + 4 + m_sAudioInput.Length + 4 + m_sEndChime.Length + 1 + 4 + m_sMessageNames.Length + 4 + m_sOutputNames.Length + 4 + 4 + m_sStartChime.Length + 4 + 4 + m_sMacroName.Length + 4 + 4 + 4 + 4;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);

            m_sAudioInput = ReadPrefixedChars(r);

            m_sEndChime = ReadPrefixedChars(r);

            // One byte between the end chime and the message names. Reading it wider would shift
            // every later field.
            m_bLiveSpeech = r.ReadBoolean();

            m_sMessageNames = ReadPrefixedChars(r);
            
            m_sOutputNames = ReadPrefixedChars(r);

            m_uPriority = r.ReadUInt32();

            m_sStartChime = ReadPrefixedChars(r);

            m_uMessageRepeat = r.ReadUInt32();

            m_sMacroName = ReadPrefixedChars(r);

            m_uOriginalCallId = r.ReadUInt32();

            m_uOutputHandling = (TOICallOutputHandling)r.ReadUInt32();

            m_uTiming = (TOICallTiming)r.ReadUInt32();

            m_reserved = r.ReadUInt32();
        }

        /// <summary>
        /// Int32 character count then characters. Seekable streams reject counts above the
        /// remaining bytes before reading.
        /// </summary>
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

    /// <summary>
    /// Adds the names of unreached resources as one length-prefixed string.
    /// </summary>
    [ClassIdAttribute(4616456u)]
    public class DET_CallTimeoutDiagEventV2 : CallEvent
    {
        /// <summary>	string containing names of the resources that the call was waiting for, from lowest to highest order </summary>
        private String m_sUnreachedResources;

        /// <summary>
        /// Gets the unreached resources
        /// </summary>
        /// <value>
        /// The unreached resources.
        /// </value>
        public String Unreached
        {
            get
            {
                return m_sUnreachedResources;
            }
        }
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // The 4-byte prefix plus one byte per character.
                return superSize + 4 + m_sUnreachedResources.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sUnreachedResources = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters, with the same seekable-stream bound check as the other
        /// string readers.
        /// </summary>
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

    /// <summary>
    /// Supervision faults add a two-byte item id after the DiagEvent fields. Subclasses read their
    /// extras after it.
    /// </summary>
    public class SuperVisionFault : DiagEvent
    {
        /// <summary>
        /// identifies the faulty part of the system
        /// </summary>
        private UInt16 m_uSupervisionItemId;

        /// <summary>
        /// Gets unique id that identifies a system operation
        /// </summary>
        /// <value>
        /// The super vision item identifier.
        /// </value>
        public UInt16 SuperVisionItemId
        {
            get
            {
                return m_uSupervisionItemId;
            }
        }

        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // Two bytes, matching ReadUInt16.
                return superSize + sizeof(UInt16);
            }
        }

        /// <summary>
        /// Unmarshals data from its raw form
        /// </summary>
        /// <param name="r">Binary reader containing the rax data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            this.m_uSupervisionItemId = r.ReadUInt16();
        }
    }

    [ClassIdAttribute(4616961u)]
    public class DET_AmpFailure : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616962u)]
    public class DET_AmpFailureOrOverload : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616963u)]
    public class DET_AmpGroundShort : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616964u)]
    public class DET_AmpOverheat : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616965u)]
    public class DET_AmpOverheatMute : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616966u)]
    public class DET_AmpOverload : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616967u)]
    public class DET_AmpShortCircuit : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616968u)]
    public class DET_AudioPathSupervision : SuperVisionFault
    {
    }

    /// <summary>
    /// Adds a four-byte error code after the supervision item id.
    /// </summary>
    [ClassIdAttribute(4616971u)]
    public class DET_CobraNetInterface : SuperVisionFault
    {
        /// <summary>
        /// The internal error code
        /// </summary>
        private UInt32 m_uErrorcode;

        /// <summary>
        /// Gets the error code
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public UInt32 ErrorCode
        {
            get
            {
                return m_uErrorcode;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4;
            }
        }

        /// <summary>
        /// Unmarshals data from its raw form
        /// </summary>
        /// <param name="r">Binary reader containing the rax data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uErrorcode = r.ReadUInt32();
        }
    }

    [ClassIdAttribute(4616972u)]
    public class DET_CobraNetNetwork : SuperVisionFault
    {
	}

    [ClassIdAttribute(4616975u)]
    public class DET_EolFailure : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616979u)]
    public class DET_LineShortCircuit : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616981u)]
    public class DET_MicrophoneSupervision : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616982u)]
    public class DET_PilotToneCalibration : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616983u)]
    public class DET_PowerBackupSupply : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616984u)]
    public class DET_PowerMainsSupply : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616987u)]
    public class DET_SystemInputContact : SuperVisionFault
    {
    }

    /// <summary>
    /// Slave list: a one-byte count, then for each slave a one-byte address and a length-prefixed
    /// name.
    /// </summary>
    [ClassIdAttribute(4616994u)]
    public class DET_EndOfLineSupervision : SuperVisionFault
    {
        /// <summary>
        /// Number of failed slaves
        /// </summary>
        private Byte m_bNrOfSlaves;

        /// <summary>
        /// Null until Unmarshal runs, then exactly NrOfSlaves entries long.
        /// </summary>
        private TWls2Slave[] m_slaveArray;

        /// <summary>
        /// Gets the number of failed slaves.
        /// </summary>
        /// <value>
        /// The number of slaves.
        /// </value>
        public Byte NrOfSlaves
        {
            get
            {
                return m_bNrOfSlaves;
            }
        }

        public TWls2Slave[] Slaves
        {
            get
            {
                return m_slaveArray;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                int slaveSize = 0;
                // Needs Unmarshal first, because the array is null until then.
                foreach (var slave in m_slaveArray)
                {
                    // Each slave takes 1 address byte, 4 prefix bytes and one byte per name
                    // character. Two slaves named "A1" and "B" give 1 + 7 + 6 = 14.
                    slaveSize += 1 + 4 + slave.SlaveName.Length;
                }

                return superSize + 1 + slaveSize;
            }
        }

        /// <summary>
        /// Unmarshals data from its raw form
        /// </summary>
        /// <param name="r">Binary reader containing the rax data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            // The count is a byte, so there are at most 255 slaves. Zero gives an empty array and
            // no further reads.
            this.m_bNrOfSlaves = r.ReadByte();

            m_slaveArray = new TWls2Slave[m_bNrOfSlaves];
            // The count is at most 255, so the byte index stops before it could wrap.
            for (Byte lIndex = 0; lIndex < m_bNrOfSlaves; ++lIndex)
            {
                m_slaveArray[lIndex].SlaveAddress = r.ReadByte();
                m_slaveArray[lIndex].SlaveName = ReadPrefixedChars(r);
            }
        }

        /// <summary>
        /// Int32 count then characters. On a seekable stream, a count above the remaining bytes
        /// throws EndOfStreamException.
        /// </summary>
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

    /// <summary>
    /// Same slave-list layout as DET_EndOfLineSupervision, under its own class id.
    /// </summary>
    [ClassIdAttribute(4616995u)]
    public class DET_LoudSpeakerSupervision : DET_EndOfLineSupervision
    {
    }

    [ClassIdAttribute(4616997u)]
    public class DET_RemotePowerSupply : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616998u)]
    public class DET_RemoteBackupPowerSupply : SuperVisionFault
    {
    }

    [ClassIdAttribute(4616999u)]
    public class DET_RemoteConnection : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617000u)]
    public class DET_PowerBackupSupply2 : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617001u)]
    public class DET_PowerMainsSupply2 : SuperVisionFault
    {
	}

    [ClassIdAttribute(4617002u)]
    public class DET_GroupAFault : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617003u)]
    public class DET_GroupBFault : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617004u)]
    public class DET_ClassASwitchOver : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617005u)]
    public class DET_HundredVLineFault : SuperVisionFault
    {
    }

    [ClassIdAttribute(4617006u)]
    public class DET_Wls2CcbSyncError : SuperVisionFault
    {
    }

    /// <summary>
    /// Derives from DiagEvent directly, so no supervision item id is read.
    /// </summary>
    [ClassIdAttribute(4616969u)]
    public class DET_BoosterStandBy : DiagEvent
    {
    }

    /// <summary>
    /// Two four-byte counts follow the DiagEvent fields: configured first, then connected.
    /// </summary>
    [ClassIdAttribute(4616970u)]
    public class DET_CallStationExtension : DiagEvent
    {
        /// <summary>	Number of configured Call Stations </summary>
        private UInt32 m_uNumberConfigured;
        /// <summary>	Number of connected Call Stations </summary>
        private UInt32 m_uNumberConnected;
        /// <summary>
        /// Gets the number of configured call stations
        /// </summary>
        /// <value>
        /// The configurednumber.
        /// </value>
        public UInt32 NumberConfigured
        {
            get
            {
                return m_uNumberConfigured;
            }
        }
        /// <summary>
        /// Gets the number of connected call stations
        /// </summary>
        /// <value>
        /// The connected.
        /// </value>
        public UInt32 NumberConnected
        {
            get
            {
                return m_uNumberConnected;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 2 * 4;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uNumberConfigured = r.ReadUInt32();
            m_uNumberConnected = r.ReadUInt32();
        }
    }

    [ClassIdAttribute(4616973u)]
    public class DET_ConfigurationFile : DiagEvent
    {
	}

    /// <summary>
    /// Expected version first, then loaded, each length-prefixed.
    /// </summary>
    [ClassIdAttribute(4616974u)]
    public class DET_ConfigurationVersion : DiagEvent
    {
        /// <summary>	The expected version </summary>
        private String m_sExpected;
        /// <summary>	The loaded version </summary>
        private String m_sLoaded;


        /// <summary>
        /// Gets the expected version
        /// </summary>
        /// <value>
        /// The expected value.
        /// </value>
        public String Expected
        {
            get
            {
                return m_sExpected;
            }
        }

        /// <summary>
        /// Gets the loaded version
        /// </summary>
        /// <value>
        /// The loaded value.
        /// </value>
        public String Loaded
        {
            get
            {
                return m_sLoaded;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // Two four-byte prefixes plus one byte per character of each version string.
                return superSize + 2 * 4 + m_sExpected.Length + m_sLoaded.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sExpected = ReadPrefixedChars(r);

            m_sLoaded = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters. Counts above the remaining bytes of a seekable stream are
        /// rejected.
        /// </summary>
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

    [ClassIdAttribute(4616976u)]
    public class DET_FlashCardChecksum : DiagEvent
    {
    }

    [ClassIdAttribute(4616977u)]
    public class DET_FlashCardMissing : DiagEvent
    {
	}

    /// <summary>
    /// Adds one four-byte error code after the DiagEvent fields.
    /// </summary>
    [ClassIdAttribute(4616978u)]
    public class DET_IllegalConfiguration : DiagEvent
    {
        /// <summary>
        /// Code to identify the specific illegal configuration
        /// </summary>
        private UInt32 m_errorCode;

        /// <summary>
        /// Gets the illegal configuration error code
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>

        public UInt32 ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_errorCode = r.ReadUInt32();
        }
    }

    [ClassIdAttribute(4616980u)]
    public class DET_MemoryError : DiagEvent
    {
        /// <summary>	The eeprom error </summary>
        private bool m_bEepromError;
        /// <summary>	The flash error </summary>
        private bool m_bFlashError;

        /// <summary>
        /// Gets the flag that determines if the eeprom is reporting an error
        /// </summary>
        /// <value>
        /// Flag <see langword="true"/> to indicate that an eeprom error was raised
        /// </value>
        public bool EepromError
        {
            get
            {
                return m_bEepromError;
            }
        }

        /// <summary>
        /// Gets the flag that determines if the flash memory is reporting an error
        /// </summary>
        /// <value>
        /// Flag <see langword="true"/> to indicate that a flash memory error was raised
        /// </value>
        public bool FlashError
        {
            get
            {
                return m_bFlashError;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // Two one-byte flags, EEPROM first, then flash. Any nonzero byte reads as true.
                return superSize + 1 + 1;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_bEepromError = r.ReadBoolean();

            m_bFlashError = r.ReadBoolean();
        }
    }

    /// <summary>
    /// Adds one length-prefixed string of missing message names.
    /// </summary>
    [ClassIdAttribute(4616985u)]
    public class DET_PrerecordedMessageNames : DiagEvent
    {
        /// <summary>	String with all the missing message names </summary>
        private String m_sMissingNames;

        /// <summary>
        /// Gets the missing names
        /// </summary>
        /// <value>
        /// The missing names.
        /// </value>
        public String MissingNames
        {
            get
            {
                return m_sMissingNames;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4 + m_sMissingNames.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sMissingNames = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters, with the seekable-stream bound check.
        /// </summary>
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

    [ClassIdAttribute(4616986u)]
    public class DET_RedundantRingBroken : DiagEvent
    {
	}

    [ClassIdAttribute(4616988u)]
    public class DET_UnitMissing : DiagEvent
    {
	}

    [ClassIdAttribute(4616989u)]
    public class DET_UnitNotConfigured : DiagEvent
    {
    }

    [ClassIdAttribute(4616990u)]
    public class DET_UnitReset : DiagEvent
    {
        /// <summary>	Type of chip </summary>
        private TOIChipType m_chipType;

        /// <summary>
        /// Gets the type of the chip
        /// </summary>
        /// <value>
        /// The type of the chip.
        /// </value>
        public TOIChipType ChipType
        {
            get
            {
                return m_chipType;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            // Read as UInt32 and cast without a range check, so values outside the enum are kept
            // as numbers.
            m_chipType = (TOIChipType)r.ReadUInt32();
        }

    }

    [ClassIdAttribute(4616991u)]
    public class DET_UnitUnknownType : DiagEvent
    {
	}

    [ClassIdAttribute(4616992u)]
    public class DET_UserInjectedFault : DiagEvent
    {
        /// <summary>	Type of fault </summary>
        private String m_sErrorDescription;

        /// <summary>
        /// Gets the Error description
        /// </summary>
        /// <value>
        /// The error description.
        /// </value>
        public String ErrorDescription
        {
            get
            {
                return m_sErrorDescription;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4 + m_sErrorDescription.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sErrorDescription = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters. Seekable streams reject counts above the remaining bytes.
        /// </summary>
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

    [ClassIdAttribute(4616993u)]
    public class DET_WLSBoard : DiagEvent
    {
        /// <summary>	Number of the amplifier card </summary>
        private UInt32 m_uAmplifier;
        /// <summary>	true if amplifier card is present </summary>
        private bool m_bPresent;

        /// <summary>
        /// Gets the amplifier number.
        /// </summary>
        /// <value>
        /// The amplifier number.
        /// </value>
        public UInt32 Amplifier
        {
            get
            {
                return m_uAmplifier;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the amplifier card is present.
        /// </summary>
        /// <value>
        /// Flag <see langword="true"/> when the amplifier card is present.
        /// </value>
        public bool Present
        {
            get
            {
                return m_bPresent;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // sizeof(bool) is 1, so the payload is 5 bytes: amplifier number, then presence
                // flag.
                return superSize + 0x04 + sizeof(bool);
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_uAmplifier = r.ReadUInt32();

            m_bPresent = r.ReadBoolean();
        }
    }

    /// <summary>
    /// Current version first, then the minimal one, each length-prefixed.
    /// </summary>
    [ClassIdAttribute(4616996u)]
    public class DET_IncompatibleHWVersion : DiagEvent
    {
        /// <summary>	Current version of the hardware </summary>
        private String m_sCurrentVersion;
        /// <summary>	Minimal required version of the hardware </summary>
        private String m_sMinimalVersion;

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public String CurrentVersion
        {
            get
            {
                return m_sCurrentVersion;
            }
        }

        /// <summary>
        /// Gets the minimal version.
        /// </summary>
        /// <value>
        /// The minimal version.
        /// </value>
        public String MinimalVersion
        {
            get
            {
                return m_sMinimalVersion;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 2 * 4 + m_sCurrentVersion.Length + m_sMinimalVersion.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sCurrentVersion = ReadPrefixedChars(r);
            m_sMinimalVersion = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters, with the same bound check on seekable streams.
        /// </summary>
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

    [ClassIdAttribute(4617007u)]
    public class DET_AmpMissing : DiagEvent
    {
    }

    /// <summary>
    /// Current version first, then the required one, each length-prefixed.
    /// </summary>
    [ClassIdAttribute(4617008u)]
    public class DET_InvalidFWVersion : DiagEvent
    {
        private string m_sCurrentVersion;

        private string m_sRequiredVersion;

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <value>
        /// The current version.
        /// </value>
        public String CurrentVersion
        {
            get
            {
                return m_sCurrentVersion;
            }
        }

        /// <summary>
        /// Gets the required version.
        /// </summary>
        /// <value>
        /// The required version.
        /// </value>
        public String RequiredVersion
        {
            get
            {
                return m_sRequiredVersion;
            }
        }

        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 2 * 4 + m_sCurrentVersion.Length + m_sRequiredVersion.Length;
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sCurrentVersion = ReadPrefixedChars(r);
            m_sRequiredVersion = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters. A count above the remaining bytes of a seekable stream
        /// throws.
        /// </summary>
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

    [ClassIdAttribute(4617009u)]
    public class DET_RedundantPowerFault : DiagEvent
    {
    }

    [ClassIdAttribute(4617010u)]
    public class DET_LineInputSupervision : DiagEvent
    {
    }

    /// <summary>
    /// Same 5-byte layout as DET_WLSBoard under a different class id.
    /// </summary>
    [ClassIdAttribute(4617011u)]
    public class DET_WLSBoardMainSpare : DiagEvent
    {
        /// <summary>	Number of the amplifier card </summary>
        private UInt32 m_amplifier;
        /// <summary>	true if amplifier card is present </summary>
        private bool m_present;

        /// <summary>
        /// Gets the amplifier number.
        /// </summary>
        /// <value>
        /// The amplifier number.
        /// </value>
        public UInt32 Amplifier
        {
            get
            {
                return m_amplifier;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the amplifier card is present.
        /// </summary>
        /// <value>
        /// Flag <see langword="true"/> when the amplifier card is present.
        /// </value>
        public bool Present
        {
            get
            {
                return m_present;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 0x04 + sizeof(bool);
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_amplifier = r.ReadUInt32();

            m_present = r.ReadBoolean();
        }
    }

    [ClassIdAttribute(4617012u)]
    public class DET_NoFaults : DiagEvent
    {
    }

    /// <summary>
    /// Adds one length-prefixed string of zone names.
    /// </summary>
    [ClassIdAttribute(4617013u)]
    public class DET_ZoneLineFault : DiagEvent
    {
        /// <summary>
        /// String containing names of the zones that contain faulty devices
        /// </summary>
        private String m_sZoneNames;

        /// <summary>
        /// Gets the zone names.
        /// </summary>
        /// <value>
        /// The zone names.
        /// </value>
        public String ZoneNames
        {
            get
            {
                return m_sZoneNames;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                return superSize + 4 + m_sZoneNames.Length;
            }
        }
        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_sZoneNames = ReadPrefixedChars(r);
        }

        /// <summary>
        /// Int32 count then characters, with the seekable-stream bound check.
        /// </summary>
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

    [ClassIdAttribute(4617014u)]
    public class DET_OmneoInterface : DiagEvent
    {
        /// <summary>
        /// The internal error code
        /// </summary>
        private UInt32 m_errorCode;

        /// <summary>
        /// Gets the error code;
        /// </summary>
        public UInt32 ErrorCode
        {
            get
            {
                return m_errorCode;
            }
        }
        /// <summary>
        /// Returns the expected size in bytes of this class when marshalled
        /// </summary>
        public override int Size
        {
            get
            {
                int superSize = base.Size;
                // sizeof(int) is 4, matching the UInt32 read in Unmarshal.
                return superSize + sizeof(int);
            }
        }

        /// <summary>
        /// Unmarshals data from the reader
        /// </summary>
        /// <param name="r">Binaryreader containing the raw data</param>
        public override void Unmarshal(BinaryReader r)
        {
            base.Unmarshal(r);
            m_errorCode = r.ReadUInt32();
        }
    }

    [ClassIdAttribute(4617015u)]
    public class DET_OmneoNetwork : DiagEvent
    {
    }

    [ClassIdAttribute(4617016u)]
    public class DET_AmpFanFault : DiagEvent
    {
    }

}
