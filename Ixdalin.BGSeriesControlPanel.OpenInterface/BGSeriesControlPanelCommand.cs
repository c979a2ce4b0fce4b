/*
 * Builds and parses the byte frames exchanged with the panel. Every frame starts with three header
 * bytes: the protocol identifier, a length byte counting everything after itself, and the command
 * type. Subclasses override Length and Marshal to append their payload after base.Marshal.
 * ParseCommand goes the other way: it reads the type byte of a received frame, picks a subclass
 * (some by the length byte too, some built from payload bytes) and then calls Unmarshal, which
 * stores the length byte for subclasses to read through CommandLength. Length and Marshal must
 * agree, because the length byte is derived from Length and not from the array Marshal produces.
 */
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;
using System;
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// Base class for all commands. It defines the constants that uniquely defines each command 
    /// and base implementation of the type pattern.
    /// </summary>
    /// <remarks>
    /// Implementation based on the type pattern. Each subclass represents a concrete type.
    /// Do not support inheritance!
    /// 
    /// Each command has at least two characters (each on byte size):
    ///  -first character should be set to '01' (form/address)
    ///  -second character is the length of the command starting with the character after length character.
    ///  -third character is the command type (from the CommandType enumeration) and can be repeated for all command characters (see fourth character).
    /// </remarks>
    public class BGSeriesControlPanelCommand
    {
        /// <summary>
        /// Values are the command type byte at COMMANDTYPEPOSITION; ParseCommand casts the received
        /// byte straight to this enum, so a value not listed here, or listed but without a case in
        /// ParseCommand, ends in its default branch.
        /// </summary>
        public enum BGSeriesControlPanelCommandType
        {
            /// <summary>
            /// Has no case in ParseCommand, so a frame whose type byte is 0 throws
            /// NotImplementedException.
            /// </summary>
            Unknown = 0,
            Mode2WhatAreYouType = 0x01,
            Mode2TerminateSessionType = 0x05,
            Mode2PasscodeType = 0x06,
            Mode2ReqPermissionForPanelActionType = 0x07,
            Mode2ReqAlarmMemorySummaryType = 0x08,
            Mode2ReqAllowedAreasForAreaActionType = 0x09,
            Mode2ReqAllowedDoorsForDoorAction = 0x0A,
            Mode2ReqProtocolVersionType = 0x10,
            Mode2SetPanelDateTimeType = 0x11,
            Mode2ReqPanelDateTimeType = 0x12,
            Mode2ReqRawHistoryEventsType = 0x15,
            Mode2ReqTextHistoryEventsType = 0x16,
            Mode2SetWatchModeType = 0x17,
            Mode2ResetSensorsType = 0x18,
            Mode2SilenceBellsType = 0x19,
            Mode2ReqPanelCapacitiesType = 0x1F,
            Mode2ReqPanelSystemStatusType = 0x20,
            Mode2ReqAlarmMemoryPrioritiesType = 0x21,
            Mode2ReqAlarmAreasByPriorityType = 0x22,
            Mode2ReqAlarmMemoryDetailType = 0x23,
            Mode2ReqConfiguredAreasType = 0x24,
            Mode2ReqAreaAuthoritiesType = 0x25,
            Mode2ReqAreaStatusType = 0x26,
            Mode2ArmPanelAreasType = 0x27,
            Mode2ReqAreasNotReadyToArmType = 0x28,
            Mode2ReqAreaTextType = 0x29,
            Mode2SetAreaTextType = 0x2A,
            Mode2ReqConfiguredDoorsType = 0x2B,
            Mode2ReqDoorStatusType = 0x2C,
            Mode2SetDoorStateType = 0x2D,
            Mode2ReqDoorTextType = 0x2E,
            Mode2SetDoorTextType = 0x2F,
            Mode2ReqConfiguredOutputsType = 0x30,
            Mode2SetOutputStateType = 0x32,
            Mode2ReqOutputTextType = 0x33,
            Mode2SetOutputTextType = 0x34,
            Mode2ReqConfiguredPointsType = 0x35,
            Mode2ReqPointsInAreaType = 0x36,
            Mode2ReqFaultedPointsType = 0x37,
            Mode2ReqPointStatusType = 0x38,
            Mode2ReqPointTextType = 0x3C,
            Mode2SetPointTextType = 0x3D,
            Mode2ReqUTCDateTimeType = 0x57,
            Mode2SetUTCDateTimeType = 0x58,
            Mode2ReqPointStatusExtType = 0x59,
            Mode2ReqOverallConfigChecksum = 0x5E,
            Mode2SetSubscriptionsType = 0x5F,
            Mode2ReqRawHistoryEventsExtType = 0x63,
            Mode2TestSubscriptionsType = 0xC5,
            Mode2ReqSubscriptionsType = 0xC6,
        };

        /// <summary>
        /// The three header bytes (identifier, length, type); subclasses add their payload size on
        /// top of this.
        /// </summary>
        public const int IntrusionCommandBaseLength = 3;
        /// <summary>
        /// Index of the length byte, read by Unmarshal and by ParseCommand to tell the text request
        /// variants apart.
        /// </summary>
        public static readonly int LENGTHPOSITION = 1;
        /// <summary>
        /// Index of the command type byte; ParseCommand needs the frame to be longer than this.
        /// </summary>
        public static readonly int COMMANDTYPEPOSITION = 2;

        /// <summary>
        /// Written as the first byte of every frame Marshal produces.
        /// </summary>
        private const BGSeriesControlPanelProtocolType PROTOCOLIDENTIFIER = BGSeriesControlPanelProtocolType.CommandAndResponseType;

        /// <summary>
        /// Gets the length of the command minus CommandFormat and CommandCount chars
        /// </summary>
        private byte m_commandLength;
        /// <summary>
        /// Holds the received length byte after Unmarshal; stays 0 for commands built for sending.
        /// </summary>
        protected byte CommandLength { get { return m_commandLength; } }

        private BGSeriesControlPanelCommandType m_commandType;
        public BGSeriesControlPanelCommandType CommandType
        {
            get
            {
                return m_commandType;
            }
        }

        /// <summary>
        /// The length of the current command.
        /// In our case it is base command
        /// </summary> 
        public virtual byte Length
        {
            // Marshal writes Length - 2 into the length byte, so an override must count exactly
            // the bytes its Marshal appends. The result is a byte, so a payload larger than 252
            // bytes wraps around.
            get { return IntrusionCommandBaseLength; }
        }

        /// <summary>
        /// The byte[] that CommandProcessing sends to PanelCommunication.
        /// List of all Bytes contained in command.
        /// </summary>
        public virtual byte[] Marshal
        {
            get
            {
                // Exactly the three header bytes; subclasses concatenate their payload after this
                // array.
                byte[] bytes = new byte[3];
                bytes[0] = (byte)PROTOCOLIDENTIFIER;
                // Excludes the identifier and length bytes: the base Length 3 gives 1, and a
                // subclass with a five-byte payload (Length 8) gives 6.
                bytes[1] = (byte)(Length - 2);//first and second byte excluded from length)
                bytes[2] = (byte)m_commandType;
                return bytes;
            }
        }

        public virtual void Unmarshal(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // A one-byte array has no length byte, so at least two bytes are required.
            if (data.Length <= LENGTHPOSITION)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Length should be larger than {0}", LENGTHPOSITION), "data");
            }
            if (data != null && data.Length > LENGTHPOSITION)
            {
                // Only the length byte is read; payload fields are not filled from data, so
                // commands created by ParseCommand keep whatever their constructor set.
                m_commandLength = data[LENGTHPOSITION];
            }
        }

        /// <summary>
        /// Factory method that creates the appropriate Command concrete object based on the command type.
        /// Command can be response from the server or command from the client.
        /// </summary>
        /// <param name="data">Received data</param>
        /// <returns>Command object</returns>
        public static BGSeriesControlPanelCommand ParseCommand(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Three bytes are the minimum needed to reach the type byte; shorter input throws
            // before any lookup.
            if (data.Length <= COMMANDTYPEPOSITION)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Length should be larger than {0}", COMMANDTYPEPOSITION), "data");
            }
            BGSeriesControlPanelCommand retVal = null;
            if (data != null && data.Length > COMMANDTYPEPOSITION)
            {
                // A type byte matching none of the cases below, including defined values such as
                // the alarm memory requests, falls to the default branch and throws.
                switch ((BGSeriesControlPanelCommandType)data[COMMANDTYPEPOSITION])
                {
                    case BGSeriesControlPanelCommandType.Mode2PasscodeType:
                        retVal = new Mode2Passcode();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2WhatAreYouType:
                        retVal = new Mode2WhatareYou();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqPanelSystemStatusType:
                        retVal = new Mode2ReqPanelSystemStatus();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetSubscriptionsType:
                        retVal = new Mode2SetSubscriptions();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqConfiguredPointsType:
                        retVal = new Mode2ReqConfiguredPoints();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqPanelDateTimeType:
                        retVal = new Mode2ReqPanelDateTime();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2TerminateSessionType:
                        retVal = new Mode2TerminateSession();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType:
                        retVal = new Mode2ArmPanelAreas();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SilenceBellsType:
                        retVal = new Mode2SilenceBells();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqConfiguredAreasType:
                        retVal = new Mode2ReqConfiguredAreas();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqPointsInAreaType:
                        retVal = new Mode2ReqPointsInArea();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqPointTextType:
                        // Point text has two layouts told apart by the length byte: 4 gives
                        // Mode2ReqPointText, 5 gives Mode2ReqPointTextv2; any other value leaves
                        // retVal null, so Unmarshal is skipped and null is returned.
                        if (data[LENGTHPOSITION] == 4)
                        {
                            retVal = new Mode2ReqPointText();
                        }
                        else if (data[LENGTHPOSITION] == 5)
                        {
                            retVal = new Mode2ReqPointTextv2();
                        }
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqConfiguredDoorsType:
                        retVal = new Mode2ReqConfiguredDoors();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqDoorTextType:
                        retVal = new Mode2ReqDoorText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqAreaTextType:
                        // Same length-byte choice as for point text: 4 or 5 selects the variant,
                        // other values return null.
                        if (data[LENGTHPOSITION] == 4)
                        {
                            retVal = new Mode2ReqAreaText();
                        }
                        else if (data[LENGTHPOSITION] == 5)
                        {
                            retVal = new Mode2ReqAreaTextv2();
                        }
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqOverallConfigChecksum:
                        retVal = new Mode2ReqOverallConfigChecksum();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqConfiguredOutputsType:
                        retVal = new Mode2ReqConfiguredOutputs();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqOutputTextType:
                        retVal = new Mode2ReqOutputText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetOutputStateType:
                        retVal = new Mode2SetOutputState();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetDoorTextType:
                        retVal = new Mode2SetDoorText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetDoorStateType:
                        retVal = new Mode2SetDoorState();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetOutputTextType:
                        retVal = new Mode2SetOutputText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetPointTextType:
                        retVal = new Mode2SetPointText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetPanelDateTimeType:
                        // Arguments come from payload bytes 3 to 7, so a frame of this type must
                        // hold at least eight bytes.
                        retVal = new Mode2SetPanelDateTime(data[3], data[4], data[5], data[6], data[7]);
                        break;
                    case BGSeriesControlPanelCommandType.Mode2SetAreaTextType:
                        retVal = new Mode2SetAreaText();
                        break;
                    case BGSeriesControlPanelCommandType.Mode2ReqRawHistoryEventsType:
                        // Byte 3 is the event count; bytes 4 to 7 rebuild the starting event
                        // big-endian, matching the order Mode2ReqRawHistoryEvents.Marshal writes
                        // it, e.g. 00 00 01 2C gives 300.
                        retVal = new Mode2ReqRawHistoryEvents(data[3], (uint)((data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7]));
                        break;
                    default:
                        // An undefined type byte prints as its numeric value in this message.
                        throw new NotImplementedException(String.Format(CultureInfo.CurrentCulture, "Not implemented command response for {0}", (BGSeriesControlPanelCommandType)data[2]));
                }
                // Null here only in the text cases whose length byte is neither 4 nor 5.
                if (retVal != null)
                {
                    retVal.Unmarshal(data);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Constructor that should be called only from the derived classes.
        /// </summary>
        protected BGSeriesControlPanelCommand(BGSeriesControlPanelCommandType cmdType)
        {
            // The type is set once here and never changed; it becomes the third byte of every
            // Marshal result.
            m_commandType = cmdType;
        }

        public override string ToString()
        {
            // Uses the virtual Marshal, so subclasses show their payload bytes as well.
            byte[] data = Marshal;
            // BitConverter gives hyphen-separated hex pairs; replacing each hyphen and adding the
            // leading 0x turns a tail such as -01-20 into , 0x01, 0x20 inside the brackets.
            return String.Format(CultureInfo.CurrentCulture, "{0}: [0x{1}]", m_commandType, BitConverter.ToString(data).Replace("-", ", 0x"));
        }

        /// <summary>
        /// Returns null here; Mode2ReqProtocolVersion and some other subclasses override it to
        /// return an empty string.
        /// </summary>
        public virtual string ParseResponse(byte[] response)
        {
            // Never implemented.
            return null;
        }
    }
}
