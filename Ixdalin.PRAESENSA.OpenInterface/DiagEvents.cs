using System;
using System.Collections.Generic;
using System.IO;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    #region basic event classes

    /// <summary>
    /// Diagnostics event information.
    /// </summary>
    public class DiagEvent : OpenInterfaceClassMarshaller {

        #region attributes
        /// <summary>
        /// Store event group
        /// </summary>
        private TOIDiagEventGroup m_diagEventGroup;
        /// <summary>
        /// Store event id
        /// </summary>
        private UInt32 m_uDiagEventId;
        /// <summary>
        /// Store event state [ACTIVE, ACKNOWLEDGED, RESOLVED, CONFIRMED, NONE]
        /// </summary>
        private TOIDiagEventState m_diagEventState;
        /// <summary>
        /// Timestamp when an event was added
        /// </summary>
        private DateTime m_tAddTime;
        /// <summary>
        /// Timestamp when the event was acknowledged
        /// </summary>
        private DateTime m_tAcknowledgeTime;
        /// <summary>
        /// Timestamp when an event was resolved
        /// </summary>
        private DateTime m_tResolveTime;
        /// <summary>
        /// Timestamp when an event was modified to IDLE
        /// </summary>
        private DateTime m_tResetTime;
        /// <summary>
        /// Who added the event
        /// </summary>
        private EventOriginator m_addEventOriginator;
        /// <summary>
        /// Who acknowledged the event
        /// </summary>
        private EventOriginator m_acknowledgeEventOriginator;
        /// <summary>
        /// Who resolved the event
        /// </summary>
        private EventOriginator m_resolveEventOriginator;
        /// <summary>
        /// Who modified the event to IDLE
        /// </summary>
        private EventOriginator m_resetEventOriginator;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get event group
        /// </summary>
        public TOIDiagEventGroup EventGroup { get { return m_diagEventGroup; } }
        /// <summary>
        /// Get event id
        /// </summary>
        public UInt32 EventId { get { return m_uDiagEventId; } }
        /// <summary>
        /// Get event state
        /// </summary>
        public TOIDiagEventState EventState { get { return m_diagEventState; } }
        /// <summary>
        /// Get the time the event was added
        /// </summary>
        public DateTime AddTimeStamp { get { return m_tAddTime; } }
        /// <summary>
        /// Get the time the event was acknowledged
        /// </summary>
        public DateTime AcknowledgeTimeStamp { get { return m_tAcknowledgeTime; } }
        /// <summary>
        /// Get the time the event was resolved
        /// </summary>
        public DateTime ResolveTimeStamp { get { return m_tResolveTime; } }
        /// <summary>
        /// Get the time the event was reset
        /// </summary>
        public DateTime ResetTimeStamp { get { return m_tResetTime; } }
        /// <summary>
        /// Get the who added the event
        /// </summary>
        public EventOriginator AddEventOriginator { get { return m_addEventOriginator; } }
        /// <summary>
        /// Get the originator of the last acknowledge
        /// </summary>
        public EventOriginator AcknowledgeEventOriginator { get { return m_acknowledgeEventOriginator; } }
        /// <summary>
        /// Get the originator of the last resolve
        /// </summary>
        public EventOriginator ResolveEventOriginator { get { return m_resolveEventOriginator; } }
        /// <summary>
        /// Get the remote system that requested the modify
        /// </summary>
        public EventOriginator ResetEventOriginator { get { return m_resetEventOriginator; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 28 /*attributes*/ + m_addEventOriginator.Size + m_acknowledgeEventOriginator.Size + m_resolveEventOriginator.Size + m_resetEventOriginator.Size; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The base-class fields come first in the stream, so this call must run before any
            // read below. Every derived Unmarshal in this file follows the same rule: base first,
            // then its own fields. Each Size override adds base.Size first for the same layout.
            base.Unmarshal(r);
            // Group and state are read as signed 32-bit values and cast to their enums without a
            // range check, so an unknown value is kept as its raw number rather than rejected.
            // Group, id and state plus the four timestamps are the 28 bytes Size counts as
            // attributes: 4 + 4 + 4 + 4 × 4 = 28.
            m_diagEventGroup = (TOIDiagEventGroup)r.ReadInt32();
            m_uDiagEventId = r.ReadUInt32();
            m_diagEventState = (TOIDiagEventState)r.ReadInt32();
            // Each timestamp is an unsigned count of seconds since 1970-01-01 00:00:00. It is
            // added to an epoch DateTime whose Kind is Unspecified, so no time zone conversion
            // happens here. A raw 0 gives the epoch itself and 86400 gives one day after it. The
            // count is 32-bit unsigned, so it can never move a timestamp before the epoch.
            m_tAddTime = new DateTime(1970, 1, 1).AddSeconds(r.ReadUInt32());
            m_tAcknowledgeTime = new DateTime(1970, 1, 1).AddSeconds(r.ReadUInt32());
            m_tResolveTime = new DateTime(1970, 1, 1).AddSeconds(r.ReadUInt32());
            m_tResetTime = new DateTime(1970, 1, 1).AddSeconds(r.ReadUInt32());
            // C# evaluates arguments left to right, so the first ReadUInt32 here goes to the first
            // parameter of GetMessage and the second to the second. If these reads are split into
            // local variables, that order must be kept. GetMessage then reads the rest of the
            // nested originator from the same reader, so the next line starts after the whole
            // originator.
            m_addEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            // The `as` cast leaves the field null without throwing when GetMessage returns an
            // object of another type. Size dereferences all four originators, so it requires each
            // of them to have been decoded as an EventOriginator.
            m_acknowledgeEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            // The originators are read in the fixed order add, acknowledge, resolve, reset, the
            // same order as the timestamps above. Swapping two of these lines would still decode
            // without error but would attach each originator to the wrong action.
            m_resolveEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
            m_resetEventOriginator = OpenInterfaceClassMarshaller.GetMessage(r.ReadUInt32(), r.ReadUInt32(), r) as EventOriginator;
        }
        #endregion interface
    }
    #endregion

    #region general events
    /// <summary>
    /// General diagnostic event.
    /// </summary>
    public class GeneralEvent : DiagEvent {
    }


    /* DET_EvacAcknowledge */
    /// <summary>
    /// Emergency action initiated. [EN] Intervention initiated.
    /// </summary>
    [ClassId(4616708)]
    public class DET_EvacAcknowledge : GeneralEvent {
    }

    /* DET_EvacReset */
    /// <summary>
    /// Emergency action terminated. [EN] Intervention terminated.
    /// </summary>
    [ClassId(4616709)]
    public class DET_EvacReset : GeneralEvent {
    }

    /* DET_EvacSet */
    /// <summary>
    /// Emergency action requested. [EN] Intervention requested.
    /// </summary>
    [ClassId(4616710)]
    public class DET_EvacSet : GeneralEvent {
    }

    /* DET_UnitConnect */
    /// <summary>
    /// Unit connected. [EN] Device connected.
    /// </summary>
    [ClassId(4616718)]
    public class DET_UnitConnect : GeneralEvent {
    }

   
    /* DET_DemoteToBackup */
    /// <summary>
    /// Main device will act as redundant [EN] A main device has been demoted and will take over the role of an emergency device on next system restart.
    /// </summary>
    [ClassId(4617018)]
    public class DET_DemoteToBackup : GeneralEvent {
    }

    /* DET_SCStartup */
    /// <summary>
    /// System reboot. [EN] System startup.
    /// </summary>
    [ClassId(4616713)]
    public class DET_SCStartup : GeneralEvent {
    }

    /* DET_OpenInterfaceConnect */
    /// <summary>
    /// Open Interface connect. [EN] Open Interface connected.
    /// </summary>
    [ClassId(4616714)]
    public class DET_OpenInterfaceConnect : GeneralEvent {
    }

    /* DET_OpenInterfaceDisconnect */
    /// <summary>
    /// Open Interface disconnect. [EN] Open Interface disconnected.
    /// </summary>
    [ClassId(4616715)]
    public class DET_OpenInterfaceDisconnect : GeneralEvent {
    }

    /* DET_OpenInterfaceConnectFailed */
    /// <summary>
    /// Failure during set-up of the communication mechanism with the system. [EN] An attempt of an Open Interface client to connect to the system failed due to unmatched software version or TLS.
    /// </summary>
    [ClassId(4616726)]
    public class DET_OpenInterfaceConnectFailed : GeneralEvent {
    }

    /* DET_BackupPowerModeStart */
    /// <summary>
    /// Backup Power mode started. [EN] Backup Power mode started.
    /// </summary>
    [ClassId(4616727)]
    public class DET_BackupPowerModeStart : GeneralEvent {
    }

    /* DET_BackupPowerModeEnd */
    /// <summary>
    /// Backup Power mode ended. [EN] Backup Power mode ended.
    /// </summary>
    [ClassId(4616728)]
    public class DET_BackupPowerModeEnd : GeneralEvent {
    }

    /* DET_CallLoggingSuspended */
    /// <summary>
    /// Communication logging stopped. [EN] Call logging paused.
    /// </summary>
    [ClassId(4616719)]
    public class DET_CallLoggingSuspended : GeneralEvent {
    }

    /* DET_CallLoggingResumed */
    /// <summary>
    /// Communication logging started. [EN] Call logging resumed.
    /// </summary>
    [ClassId(4616720)]
    public class DET_CallLoggingResumed : GeneralEvent {
    }

    /* DET_UserLogIn */
    /// <summary>
    /// An operator logged in on the web GUI. [EN] Logged in.
    /// </summary>
    [ClassId(4616723)]
    public class DET_UserLogIn : GeneralEvent {
    }

    /* DET_UserLogOut */
    /// <summary>
    /// An operator logged out from the web GUI. [EN] Logged out.
    /// </summary>
    [ClassId(4616724)]
    public class DET_UserLogOut : GeneralEvent {
    }

    /* DET_UserLogInFailed */
    /// <summary>
    /// An operator login failed. [EN] Log in unsuccessful.
    /// </summary>
    [ClassId(4616725)]
    public class DET_UserLogInFailed : GeneralEvent {
    }

    /* DET_ConfigurationRestored */
    /// <summary>
    /// Configuration restored. [EN] Configuration restored.
    /// </summary>
    [ClassId(4616729)]
    public class DET_ConfigurationRestored : GeneralEvent {
        #region attributes
        /// <summary>
        /// Was configuration restored?
        /// </summary>
        private bool m_bConfigurationSettingsRestored;
        /// <summary>
        /// Was security restored?
        /// </summary>
        private bool m_bSecuritySettingsRestored;
        /// <summary>
        /// Were messages restored?
        /// </summary>
        private bool m_bMessagesRestored;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get Configuration Settings Restored.
        /// </summary>
        public bool ConfigurationSettingsRestored { get { return m_bConfigurationSettingsRestored; } }
        /// <summary>
        /// Get Security Settings Restored.
        /// </summary>
        public bool SecuritySettingsRestored { get { return m_bSecuritySettingsRestored; } }
        /// <summary>
        /// Get Messages Restored.
        /// </summary>
        public bool MessagesRestored { get { return m_bMessagesRestored; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 3; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The three flags are one byte each, which is why Size adds 3. ReadBoolean treats any
            // nonzero byte as true. The order is configuration, security, messages.
            base.Unmarshal(r);
            m_bConfigurationSettingsRestored = r.ReadBoolean();
            m_bSecuritySettingsRestored = r.ReadBoolean();
            m_bMessagesRestored = r.ReadBoolean();
        }
        #endregion interface
    }

    /* DET_InControl */
    /// <summary>
    /// System in control. [EN] Control taken.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617019)]
    public class DET_InControl : GeneralEvent {
        #region attributes
        /// <summary>
        /// Call station group name.
        /// </summary>
        private String m_sCallStationGroupName;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get CallStationGroupName.
        /// </summary>
        public String CallStationGroupName { get { return m_sCallStationGroupName; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sCallStationGroupName); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Besides StringLength, Size adds 4 for the string's length field. This is the same
            // per-string length field counted as "6 string length fields" in
            // DET_CallStartDiagEventV2.
            base.Unmarshal(r);
            m_sCallStationGroupName = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }
    #endregion
    #region call events

    /// <summary>
    /// General call diagnostic event.
    /// </summary>
    public class CallDiagEventV2 : DiagEvent {

        #region attributes
        /// <summary>
        /// Call id.
        /// </summary>
        private UInt32 m_callId;
        #endregion attributes

        #region interface
        /// <summary>
        /// Call Id.
        /// </summary>
        public UInt32 CallId { get { return m_callId; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4; } }

        /// <summary>
        /// Indicate whether the event was handled or not.
        /// </summary>
        public bool Handled {
            // Handled is neither read from the stream nor counted in Size. It is a local flag that
            // is false on every new instance and changes only when a caller sets it.
            get { return m_handled; }
            set { m_handled = value; }
        }
        private bool m_handled;

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The call id comes directly after the DiagEvent fields. Every call event derived from
            // this class reads its own fields after it, so Size adds exactly 4 here.
            base.Unmarshal(r);
            m_callId = r.ReadUInt32();
        }
        #endregion interface
    }

    /* DET_CallChangeResourceDiagEventV2 */
    /// <summary>
    /// Call resources modified. [EN] Call changed.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616453)]
    public class DET_CallChangeResourceDiagEventV2 : CallDiagEventV2 {

        #region attributes
        /// <summary>
        /// modified added resources
        /// </summary>
        private String m_sAddedResources;
        /// <summary>
        /// modified removed resources
        /// </summary>
        private String m_sRemovedResources;
        #endregion attributes

        #region interface
        /// <summary>
        /// modified removed resources
        /// </summary>
        public String Removed { get { return m_sRemovedResources; } }
        /// <summary>
        /// modified added resources
        /// </summary>
        public String Added { get { return m_sAddedResources; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 4 + OpenInterfaceMessage.StringLength(m_sRemovedResources) + OpenInterfaceMessage.StringLength(m_sAddedResources); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Removed is read before Added, the reverse of the property declaration order; the
            // stream order is what counts. Size adds 4 + 4 for the two length fields. Example:
            // StringLength values 10 and 6 give base.Size + 4 + 4 + 10 + 6 = base.Size + 24.
            base.Unmarshal(r);
            m_sRemovedResources = OpenInterfaceMessage.ReadString(r);
            m_sAddedResources = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_CallEndDiagEventV2 */
    /// <summary>
    /// Call end (v2). [EN] Call ended.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616454)]
    public class DET_CallEndDiagEventV2 : CallComplete {

        #region attributes
        /// <summary>
        /// True if client aborted.
        /// </summary>
        private Boolean m_bAborted;
        /// <summary>
        /// Reason why call stopped.
        /// </summary>
        private TOICallStopReason m_stopReason;
        #endregion attributes

        #region interface
        /// <summary>
        /// True if client aborted.
        /// </summary>
        public Boolean Aborted {
            get { return m_bAborted; }
        }

        /// <summary>
        /// Reason why call stopped.
        /// </summary>
        public TOICallStopReason StopReason {
            get {
                return m_stopReason;
            }
        }
        /// <summary>
        /// This field holds the trailing 4-byte value read last in Unmarshal. It is counted in Size
        /// together with StopReason.
        /// </summary>
        public UInt32 m_bogus;
        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 8 /*StopReason, bogus*/ + 1 /*Aborted*/; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The base is CallComplete, so the DiagEvent fields, the call id and the completed
            // state are read before the three values below.
            base.Unmarshal(r);
            // Aborted is a single byte that comes before the two 4-byte values. Size counts these
            // three reads as 1 + 8, and the read order here must stay boolean, stop reason,
            // trailing value.
            m_bAborted = r.ReadBoolean();
            // The stop reason is cast without a range check, so an unknown value is kept as its
            // raw number.
            m_stopReason = (TOICallStopReason)r.ReadUInt32();
            // The trailing value is read so that the reader ends after this event; dropping the
            // read would shift the rest of the stream by 4 bytes.
            m_bogus = r.ReadUInt32();
        }
        #endregion interface
    }

    /* DET_CallStartDiagEventV2 */
    /// <summary>
    /// Call start (v2). [EN] Call started.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616455)]
    public class DET_CallStartDiagEventV2 : CallDiagEventV2 {
        #region attributes
        /// <summary>
        /// audio input.
        /// </summary>
        private String m_sAudioInput;
        /// <summary>
        /// end chime.
        /// </summary>
        private String m_sEndChime;
        /// <summary>
        /// true if live speech.
        /// </summary>
        private Boolean m_bLiveSpeech;
        /// <summary>
        /// message names.
        /// </summary>
        private String m_sMessageNames;
        /// <summary>
        /// output names.
        /// </summary>
        private String m_sOutputNames;
        /// <summary>
        /// priority.
        /// </summary>
        private UInt32 m_uPriority;
        /// <summary>
        /// start chime.
        /// </summary>
        private String m_sStartChime;
        /// <summary>
        /// message repetition.
        /// </summary>
        private UInt32 m_uMessageRepeat;
        /// <summary>
        /// macro name.
        /// </summary>
        private String m_sMacroName;
        /// <summary>
        /// original call id.
        /// </summary>
        private UInt32 m_uOriginalCallId;
        /// <summary>
        /// output handling
        /// </summary>
        private TOICallOutputHandling m_uOutputHandling;
        /// <summary>
        /// call timing
        /// </summary>
        private TOICallTiming m_uTiming;
        #endregion attributes

        #region interface
        /// <summary>
        /// audio input.
        /// </summary>
        public String AudioInput { get { return m_sAudioInput; } }
        /// <summary>
        /// end chime.
        /// </summary>
        public String EndChime { get { return m_sEndChime; } }
        /// <summary>
        /// true if live speech.
        /// </summary>
        public Boolean LiveSpeech { get { return m_bLiveSpeech; } }
        /// <summary>
        /// message names.
        /// </summary>
        public String MessageNames { get { return m_sMessageNames; } }
        /// <summary>
        /// output names.
        /// </summary>
        public String OutputNames { get { return m_sOutputNames; } }
        /// <summary>
        /// priority.
        /// </summary>
        public UInt32 Priority { get { return m_uPriority; } }
        /// <summary>
        /// start chime.
        /// </summary>
        public String StartChime { get { return m_sStartChime; } }
        /// <summary>
        /// message repetition.
        /// </summary>
        public UInt32 MessageRepeat { get { return m_uMessageRepeat; } }
        /// <summary>
        /// macro name.
        /// </summary>
        public String MacroName { get { return m_sMacroName; } }
        /// <summary>
        /// original call id.
        /// </summary>
        public UInt32 OriginalCallId { get { return m_uOriginalCallId; } }
        /// <summary>
        /// output handling
        /// </summary>
        public TOICallOutputHandling OutputHandling { get { return m_uOutputHandling; } }
        /// <summary>
        /// call timing
        /// </summary>
        public TOICallTiming CallTiming { get { return m_uTiming; } }
        /// <summary>
        /// This field holds the last 4-byte value of the event, read after CallTiming. It is one of
        /// the six fixed 4-byte values counted in Size.
        /// </summary>
        public UInt32 m_bogus;

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size {
            // The first 24 covers the six string length fields and the second 24 covers six 4-byte
            // values; the 1 is the LiveSpeech byte. Example: if the six StringLength values sum to
            // 50, Size is base.Size + 50 + 24 + 1 + 24 = base.Size + 99.
            get { return base.Size + OpenInterfaceMessage.StringLength(m_sAudioInput) + OpenInterfaceMessage.StringLength(m_sEndChime) + OpenInterfaceMessage.StringLength(m_sMessageNames) + OpenInterfaceMessage.StringLength(m_sOutputNames) + OpenInterfaceMessage.StringLength(m_sStartChime) + OpenInterfaceMessage.StringLength(m_sMacroName) + 24 /* 6 string length fields */ + 1 /* LiveSpeech */ + 24 /* Priority, MessageRepeat, Original Call Id, output handling, call timing, bogus */; }
        }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Fields are read in stream order, which differs from the declaration order. That
            // order is AudioInput, EndChime, LiveSpeech, MessageNames, OutputNames, Priority,
            // StartChime, MessageRepeat, MacroName, OriginalCallId, OutputHandling, CallTiming,
            // then the trailing value. No field is tagged, so moving any line shifts every later
            // field.
            base.Unmarshal(r);
            m_sAudioInput = OpenInterfaceMessage.ReadString(r);
            m_sEndChime = OpenInterfaceMessage.ReadString(r);
            // LiveSpeech is a single byte between two strings; it is the 1 in Size.
            m_bLiveSpeech = r.ReadBoolean();
            m_sMessageNames = OpenInterfaceMessage.ReadString(r);
            m_sOutputNames = OpenInterfaceMessage.ReadString(r);
            m_uPriority = r.ReadUInt32();
            m_sStartChime = OpenInterfaceMessage.ReadString(r);
            m_uMessageRepeat = r.ReadUInt32();
            m_sMacroName = OpenInterfaceMessage.ReadString(r);
            m_uOriginalCallId = r.ReadUInt32();
            // OutputHandling and CallTiming are cast from unsigned values without a range check,
            // so unknown values are kept as raw numbers.
            m_uOutputHandling = (TOICallOutputHandling)r.ReadUInt32();
            m_uTiming = (TOICallTiming)r.ReadUInt32();
            // The trailing 4-byte value is consumed so that the reader ends after this event.
            // Without this read, everything that follows in the stream would be shifted by 4
            // bytes.
            m_bogus = r.ReadUInt32();
        }

        #endregion interface
    }

    /* DET_CallTimeoutDiagEventV2 */
    /// <summary>
    /// Call timed out (v2). [EN] Call timed out.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616456)]
    public class DET_CallTimeoutDiagEventV2 : CallDiagEventV2 {
        #region attributes
        /// <summary>
        /// Store unreached resources
        /// </summary>
        private String m_sUnreachedResources;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get Unreached.
        /// </summary>
        public String Unreached { get { return m_sUnreachedResources; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sUnreachedResources); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // One string follows the call id; Size counts its 4-byte length field plus
            // StringLength.
            base.Unmarshal(r);
            m_sUnreachedResources = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /// <summary>
    /// Call restart (V2). [No corresponding system behavior][EN] Unused.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616457)]
    public class DET_CallRestartDiagEvent : DET_CallStartDiagEventV2 {
        #region interface
        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The restart event has exactly the layout of the start event, and both overrides only
            // forward to the base. It is a separate type so that its ClassId maps to its own
            // class.
            base.Unmarshal(r);
        }
        #endregion interface
    }

    /// <summary>
    /// Call completion. Base class for DET_CallEndDiagEventV2 and DET_CallResetDiagEvent.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616458)]
    public class CallComplete : CallDiagEventV2 {
        #region attributes
        /// <summary>
        /// call state.
        /// </summary>
        private TOICallState m_stateCompleted;
        #endregion attributes

        #region interface
        /// <summary>
        /// State of call.
        /// </summary>
        public TOICallState StateCompleted {
            get {
                return m_stateCompleted;
            }
        }
        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 /*StateCompleted*/; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // A missing reader fails here with ArgumentNullException naming "r", before any of the
            // base classes consume bytes.
            if (r == null) { throw new ArgumentNullException("r"); }
            base.Unmarshal(r);
            // The completed state follows the call id. DET_CallEndDiagEventV2 and
            // DET_CallResetDiagEvent read their own fields after it, so this must stay the last
            // read in this method. The state is cast without a range check.
            m_stateCompleted = (TOICallState)r.ReadUInt32();
        }
        #endregion interface
    }

    /// <summary>
    /// Call reset. Obsolete from V2 call protocol.
    /// </summary>
    [ClassId(4616459)]
    public class DET_CallResetDiagEvent : CallComplete {
        #region attributes
        /// <summary>
        /// reason for the reset
        /// </summary>
        private TOICallResetReason m_resetReason;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get reason for reset.
        /// </summary>
        public TOICallResetReason ResetReason { get { return m_resetReason; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 /*ResetReason*/; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // A missing reader is rejected here with ArgumentNullException before the whole base
            // chain runs.
            if (r == null) { throw new ArgumentNullException("r"); }
            base.Unmarshal(r);
            // The reset reason comes after the completed state read by CallComplete; it is the 4
            // that Size adds. It is cast without a range check.
            m_resetReason = (TOICallResetReason)r.ReadUInt32();
        }
        #endregion interface
    }

    #endregion

    #region fault events

    /// <summary>
    /// General fault event.
    /// </summary>
    public class FaultEvent : DiagEvent {
    }

    /// <summary>
    /// General fault events with severity
    /// </summary>
    public class FaultEventWithSeverity : FaultEvent {
        #region attributes
        /// <summary>
        /// Store severity
        /// </summary>
        private UInt32 m_severity;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get severity
        /// </summary>
        public UInt32 Severity { get { return m_severity; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 /*Severity*/; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Severity comes straight after the DiagEvent fields. The amplifier fault classes
            // derived from this type add no fields of their own, so for them this is the last
            // value read.
            if (r == null) { throw new ArgumentNullException("r"); }
            base.Unmarshal(r);
            m_severity = r.ReadUInt32();
        }
        #endregion interface
    }


    /* DET_AudioPathSupervision */
    /// <summary>
    /// Audio path supervision fault. [EN] Audio path fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616968)]
    public class DET_AudioPathSupervision : FaultEvent {
    }

    /* DET_MicrophoneSupervision */
    /// <summary>
    /// Microphone supervision fault. [EN] Microphone fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616981)]
    public class DET_MicrophoneSupervision : FaultEvent {
    }

    /* DET_SystemInputContact */
    /// <summary>
    /// System input contact fault. [EN] System input.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616987)]
    public class DET_SystemInputContact : FaultEvent {
    }

    /* DET_CallStationExtension */
    /// <summary>
    /// Call station extension fault. [EN] Call station extension fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616970)]
    public class DET_CallStationExtension : FaultEvent {
        #region attributes
        /// <summary>
        /// Configured number.
        /// </summary>
        private UInt32 m_uNumberConfigured;
        /// <summary>
        /// Connected number.
        /// </summary>
        private UInt32 m_uNumberConnected;
        #endregion attributes

        #region interface
        /// <summary>
        /// Configured number.
        /// </summary>
        public UInt32 NumberConfigured { get { return m_uNumberConfigured; } }

        /// <summary>
        /// Connected number.
        /// </summary>
        public UInt32 NumberConnected { get { return m_uNumberConnected; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 8; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The configured count is read before the connected count; Size adds 8 for the two
            // values. No relation between them is checked, so either may be larger.
            base.Unmarshal(r);
            m_uNumberConfigured = r.ReadUInt32();
            m_uNumberConnected = r.ReadUInt32();
        }
        #endregion interface
    }

    /* DET_ConfigurationFile */
    /// <summary>
    /// Configuration file problem, faulty or inconsistent. [EN] Configuration file incompatible or corrupt.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616973)]
    public class DET_ConfigurationFile : FaultEvent {
    }


    /* DET_ConfigurationVersion */
    /// <summary>
    /// Configuration version mismatch. [EN] Configuration file too old.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616974)]
    public class DET_ConfigurationVersion : FaultEvent {
        #region attributes
        /// <summary>
        /// Store expected version
        /// </summary>
        private String m_sExpected;
        /// <summary>
        /// Store loaded version
        /// </summary>
        private String m_sLoaded;
        #endregion attributes

        #region interface
        /// <summary>
        /// Expected version.
        /// </summary>
        public String Expected { get { return m_sExpected; } }
        /// <summary>
        /// Loaded version.
        /// </summary>
        public String Loaded { get { return m_sLoaded; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 8 + OpenInterfaceMessage.StringLength(m_sExpected) + OpenInterfaceMessage.StringLength(m_sLoaded); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Expected is read before Loaded; the 8 in Size covers their two length fields.
            // Example: StringLength values 5 and 5 give base.Size + 8 + 5 + 5 = base.Size + 18.
            base.Unmarshal(r);
            m_sExpected = OpenInterfaceMessage.ReadString(r);
            m_sLoaded = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_IllegalConfiguration */
    /// <summary>
    /// Illegal configuration. [EN] Illegal configuration.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616978)]
    public class DET_IllegalConfiguration : FaultEvent {
        #region attributes
        /// <summary>
        /// Store the error code that describes what was "illegal".
        /// </summary>
        private UInt32 m_errorCode;
        #endregion attributes

        #region interface
        /// <summary>
        /// Error code
        /// </summary>
        public UInt32 ErrorCode { get { return m_errorCode; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 /*ErrorCode*/; } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The error code is kept as a raw unsigned value and is not mapped to any enum here.
            base.Unmarshal(r);
            m_errorCode = r.ReadUInt32();
        }
        #endregion interface
    }

    /* DET_PrerecordedMessagesNames */
    /// <summary>
    /// One or more pre-recorded messages does not match. [EN] Sound source mismatch.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616985)]
    public class DET_PrerecordedMessagesNames : FaultEvent {
        #region attributes
        /// <summary>
        /// Store message names
        /// </summary>
        private String m_sMissingNames;
        #endregion attributes

        #region interface
        /// <summary>
        /// List of missing prerecorded messages.
        /// </summary>
        public String MissingNames { get { return m_sMissingNames; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sMissingNames); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // One string follows the fault fields; Size counts its 4-byte length field plus
            // StringLength.
            base.Unmarshal(r);
            m_sMissingNames = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }


    /* DET_UnitMissing */
    /// <summary>
    /// Device missing. [EN] Device fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616988)]
    public class DET_UnitMissing : FaultEvent {
    }

    /* DET_UserInjectedFault */
    /// <summary>
    /// Installer injected fault. [EN] Installer test generated fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4616992)]
    public class DET_UserInjectedFault : FaultEvent {
        #region attributes
        /// <summary>
        /// Error description
        /// </summary>
        private String m_sErrorDescription;
        #endregion attributes

        #region interface
        /// <summary>
        /// ErrorDescription.
        /// </summary>
        public String ErrorDescription { get { return m_sErrorDescription; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sErrorDescription); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // One string follows the fault fields; Size counts its 4-byte length field plus
            // StringLength.
            base.Unmarshal(r);
            m_sErrorDescription = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_NoFaults */
    /// <summary>
    /// No faults. [EN] No faults
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617012)]
    public class DET_NoFaults : FaultEvent {
    }

    /* DET_ZoneLineFault */
    /// <summary>
    /// Zone line fault. [EN] Control input fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617013)]
    public class DET_ZoneLineFault : FaultEvent {

        #region attributes

        /// <summary>
        /// Store key-spec IDs [equal to index & resource ID, so no array needed]
        /// </summary>
        private UInt32 m_keySpecResourceId;
        /// <summary>
        /// Store zone names
        /// </summary>
        private String m_sZoneNames;
        /// <summary>
        /// Store control input names
        /// </summary>
        private String m_sControlInputName;
        #endregion attributes

        #region interface
        /// <summary>
        /// Store zone resource ids.
        /// </summary>
        List<UInt32> m_zoneResourceIds=new List<UInt32>();

        /// <summary>
        /// Get Comma-separated list of zone names to which this fault applies (e.g. "Hall,Stairwell,Foyer").
        /// </summary>
        public String ZoneNames  { get { return m_sZoneNames; } }

        /// <summary>
        /// Get Name of control input (key) to which this fault applies.
        /// </summary>
        public String ControlInputName { get { return m_sControlInputName; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + 4*m_zoneResourceIds.Count + 4 + 4 + OpenInterfaceMessage.StringLength(m_sZoneNames) + 4 + OpenInterfaceMessage.StringLength(m_sControlInputName); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // The layout is: count, that many 4-byte zone ids, the key-spec id, then two strings
            // each with a 4-byte length field. Example: 3 ids and StringLength values 20 and 8
            // give base.Size + 4 + 12 + 4 + 4 + 20 + 4 + 8 = base.Size + 56.
            base.Unmarshal(r);
            // The list is cleared first so that a reused instance does not keep ids from an
            // earlier decode; the ids are replaced, not appended. The count is unsigned and the
            // loop index is 64-bit, so the comparison covers the whole UInt32 range. A count of 0
            // leaves the list empty. A count larger than the remaining data ends in
            // EndOfStreamException from ReadUInt32, and the ids read up to that point stay in the
            // list.
            m_zoneResourceIds.Clear(); var n=r.ReadUInt32(); for(Int64 i=0; i<n;i++) m_zoneResourceIds.Add(r.ReadUInt32());
            // The key-spec id follows the id list, so its position depends on the count read just
            // before it.
            m_keySpecResourceId = r.ReadUInt32();
            m_sZoneNames = OpenInterfaceMessage.ReadString(r);
            m_sControlInputName = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_PrerecordedMessagesCorrupt */
    /// <summary>
    /// One or more messages corrupted. [EN] Sound source fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617015)]
    public class DET_PrerecordedMessagesCorrupt : FaultEvent {
        #region attributes
        /// <summary>
        /// Store message names.
        /// </summary>
        private String m_sCorruptNames;
        #endregion attributes

        #region interface
        /// <summary>
        /// List of prerecorded messages with checksum error.
        /// </summary>
        public String CorruptNames { get { return m_sCorruptNames; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_sCorruptNames); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // One string follows the fault fields; Size counts its 4-byte length field plus
            // StringLength.
            base.Unmarshal(r);
            m_sCorruptNames = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_NetworkChange */
    /// <summary>
    /// Network change. [EN] Network change, typically indicating a cable error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617017)]
    public class DET_NetworkChange : FaultEvent {
        #region attributes
        /// <summary>
        /// Store number of network changes
        /// </summary>
        private UInt32 m_uNrOfNetworkChanges;
        /// <summary>
        /// Array of network changes.
        /// </summary>
        private TNetworkChangeData[] m_networkChangeArray;
        #endregion attributes


        #region interface
        /// <summary>
        /// Number of network changes affected.
        /// </summary>
        public UInt32 NrOfNetworkChanges { get { return m_uNrOfNetworkChanges; } }

        /// <summary>
        /// networkChanges.
        /// </summary>
        public TNetworkChangeData[] NetworkChanges { get { return m_networkChangeArray; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size {
            // Size walks m_networkChangeArray, so it requires Unmarshal to have run first. The 4
            // is the count field, and each entry adds its own Size.
            get {
                var size = base.Size + 4;
                foreach (var ch in m_networkChangeArray)
                    size += ch.Size;
                return size;
            }
        }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            base.Unmarshal(r);
            // The count is read before any entry. The loop index is unsigned to match it, and a
            // count of 0 gives an empty array rather than null.
            m_uNrOfNetworkChanges = r.ReadUInt32();
            var networkChanges = new List<TNetworkChangeData>();
            for (var i = 0u; i < m_uNrOfNetworkChanges; i++) {
                var change = new TNetworkChangeData();
                // Each entry is four strings in the order local port, local system, remote port,
                // remote system. Entries follow one another with no separator, so this order is
                // the only thing that keeps them apart.
                change.LocalPortId = OpenInterfaceMessage.ReadString(r);
                change.LocalSystemName = OpenInterfaceMessage.ReadString(r);
                change.RemotePortId = OpenInterfaceMessage.ReadString(r);
                change.RemoteSystemName = OpenInterfaceMessage.ReadString(r);
                networkChanges.Add(change);
            }
            // The array is assigned only after all entries have been read, so a read that fails
            // partway leaves the previous array in place. After a complete decode,
            // NrOfNetworkChanges equals the array length.
            m_networkChangeArray = networkChanges.ToArray();
        }
        #endregion interface
    }

    /* DET_Amp48VAFault */
    /// <summary>
    /// 48V fault on amplifier 'Loudspeaker A'. [EN] 48 V fault, amplifier Loudspeaker ##COUNTER## in line ##LINE_NAME##.
    /// ##COUNTER## = A (aspiring to main), B (aspiring to backup)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617216)]
    public class DET_Amp48VAFault : FaultEventWithSeverity {
    }

    /* DET_Amp48VBFault */
    /// <summary>
    /// 48V fault on amplifier 'Loudspeaker B'. [EN] 48 V fault, amplifier Loudspeaker ##COUNTER## in line ##LINE_NAME##.
    /// ##COUNTER## = A (aspiring to main), B (aspiring to backup)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617217)]
    public class DET_Amp48VBFault : FaultEventWithSeverity {
    }

    /* DET_AmpChannelFault */
    /// <summary>
    /// Amplifier channel error. [EN] Amplifier channel error, amplifier
    /// Loudspeaker ##COUNTER## or bus ##LINE_NAME## overloaded.
    /// ##COUNTER## = A (aspiring to main), B (aspiring to backup)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617218)]
    public class DET_AmpChannelFault : FaultEventWithSeverity {
    }


    /* DET_AmpShortCircuitLineAFault */
    /// <summary>
    /// Loudspeaker line A in short circuit. [EN] Short circuit On Loudspeaker Output ampA##LINE_NO##.
    /// ##LINE_NO## = 1 (line A), 2 (line B)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617221)]
    public class DET_AmpShortCircuitLineAFault : FaultEventWithSeverity {
    }

    /* DET_AmpShortCircuitLineBFault */
    /// <summary>
    /// Loudspeaker line B in short circuit. [EN] Short circuit On Loudspeaker Output ampB##LINE_NO##.
    /// ##LINE_NO## = 1 (line A), 2 (line B)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617222)]
    public class DET_AmpShortCircuitLineBFault : FaultEventWithSeverity {
    }

    /* DET_EolFailureLineAFault */
    /// <summary>
    /// Ground fault in line A end-of-line termination. [EN] Ground fault Loudspeaker line ampA##LINE_NO## and SC On.
    /// ##LINE_NO## = 1 (line A), 2 (line B)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617223)]
    public class DET_EolFailureLineAFault : FaultEventWithSeverity {
    }

    /* DET_EolFailureLineBFault */
    /// <summary>
    /// Ground fault in line B end-of-line termination. [EN] Ground fault Loudspeaker line ampB##LINE_NO## and SC On.
    /// ##LINE_NO## = 1 (line A), 2 (line B)
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617224)]
    public class DET_EolFailureLineBFault : FaultEventWithSeverity {
    }

    /* DET_Fan1Fault */
    /// <summary>
    /// Fan 1 fault. [EN] Fan 1 fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617225)]
    public class DET_Fan1Fault : FaultEvent {
    }

    /* DET_Fan2Fault */
    /// <summary>
    /// Fan 2 fault. [EN] Fan 2 fault.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617226)]
    public class DET_Fan2Fault : FaultEvent {
    }

    /* DET_GroundShortFault */
    /// <summary>
    /// Probable ground fault in line. [EN] Possible ground fault Loudspeaker line.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617227)]
    public class DET_GroundShortFault : FaultEvent {
    }

    /* DET_OverheatFault */
    /// <summary>
    /// Overheat condition on amplifier 'Loudspeaker ##COUNTER##'. [EN]
    /// Overheat condition, amplifier Loudspeaker ##COUNTER##.
    /// ##COUNTER## = A (aspiring to main), B (aspiring to backup)
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617228)]
    public class DET_OverheatFault : FaultEventWithSeverity {
    }

    /* OIDET_UnitResetFault */
    /// <summary>
    /// Unit has been restarted.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617229)]
    public class OIDET_UnitResetFault : FaultEvent {
        #region attributes
        /// <summary>
        /// Store chip type.
        /// </summary>
        private String m_chipType;
        #endregion attributes

        #region interface
        /// <summary>
        /// Get the chip type.
        /// </summary>
        public String Chiptype { get { return m_chipType; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_chipType); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // One string follows the fault fields; Size counts its 4-byte length field plus
            // StringLength.
            base.Unmarshal(r);
            m_chipType = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* OIDET_IncompatibleFirmware */
    /// <summary>
    /// Software is incompatible with system firmware. [EN] Software is incompatible with system firmware.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617230)]
    public class OIDET_IncompatibleFirmware : FaultEvent {
        #region attributes
        /// <summary>
        /// Store current version.
        /// </summary>
        private String m_current;
        /// <summary>
        /// Store expected version.
        /// </summary>
        private String m_expected;
        #endregion attributes

        #region interface
        /// <summary>
        /// Current version.
        /// </summary>
        public String Current { get { return m_current; } }
        /// <summary>
        /// Expected version.
        /// </summary>
        public String Expected { get { return m_expected; } }

        /// <summary>
        /// Return size of event for marshalling.
        /// </summary>
        public override int Size { get { return base.Size + 4 + OpenInterfaceMessage.StringLength(m_current) + 4 + OpenInterfaceMessage.StringLength(m_expected); } }

        /// <summary>
        /// Restore object from binary format.
        /// </summary>
        /// <param name="r">Source for binary data.</param>
        public override void Unmarshal(BinaryReader r) {
            // Current is read before Expected, the opposite order from DET_ConfigurationVersion.
            // Each string has its own 4 in Size.
            base.Unmarshal(r);
            m_current = OpenInterfaceMessage.ReadString(r);
            m_expected = OpenInterfaceMessage.ReadString(r);
        }
        #endregion interface
    }

    /* DET_PoESupplyFault */
    /// <summary>
    /// PoE Power supply error. [EN] PoE Power supply error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617231)]
    public class DET_PoESupplyFault : FaultEvent {
    }

    /* DET_PowerSupplyAFault */
    /// <summary>
    /// Backup or IO power supply error. [EN] Backup or IO power supply A error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617232)]
    public class DET_PowerSupplyAFault : FaultEvent {
    }


    /* DET_PowerSupplyBFault */
    /// <summary>
    /// Backup or IO power supply B error. [EN] Backup or IO power supply B error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617233)]
    public class DET_PowerSupplyBFault : FaultEvent {
    }

    /* OIDET_ExternalPowerFault */
    /// <summary>
    /// External power fault. [EN] External Power error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617234)]
    public class OIDET_ExternalPowerFault : FaultEvent {
    }


    /* OIDET_DcAux1Fault */
    /// <summary>
    /// DC Aux fault 1. [EN] DC Aux output 1 error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617235)]
    public class OIDET_DcAux1Fault : FaultEvent {
    }

    /* OIDET_DcAux2Fault */
    /// <summary>
    /// DC Aux fault 2. [EN] DC Aux output 2 error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617236)]
    public class OIDET_DcAux2Fault : FaultEvent {
    }


    /* OIDET_BatteryShortFault */
    /// <summary>
    /// Battery short circuit fault. [EN] Battery follower error - Short circuit.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617237)]
    public class OIDET_BatteryShortFault : FaultEvent {
    }

    /* OIDET_BatteryRiFault */
    /// <summary>
    /// Battery internal resistance fault. [EN] Battery follower error -
    /// Internal resistance.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617238)]
    public class OIDET_BatteryRiFault : FaultEvent {
    }

    /* OIDET_BatteryOverheatFault */
    /// <summary>
    /// Battery over temp fault. [EN] Battery follower error - Over
    /// temperature.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617239)]
    public class OIDET_BatteryOverheatFault : FaultEvent {
    }

    /* OIDET_BatteryFloatChargeFault */
    /// <summary>
    /// Battery float charge fault. [EN] Battery follower error - Fast charging
    /// failure.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617240)]
    public class OIDET_BatteryFloatChargeFault : FaultEvent {
    }

   
    /// <summary>
    /// Battery charger fault. [EN] Battery charger error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617241)]
    public class OIDET_MainsAbsentChargerFault : FaultEvent {
    }


    /* OIDET_MainsAbsentPSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, main power missing. [EN] Power supply PSU1
    /// error - Main power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617242)]
    public class OIDET_MainsAbsentPSU1Fault : FaultEvent {
    }

    /* OIDET_BackupAbsentPSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, backup power missing. [EN] Power supply
    /// PSU1 error - Backup power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617243)]
    public class OIDET_BackupAbsentPSU1Fault : FaultEvent {
    }

    /* OIDET_DcOut1PSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, DC output ##COUNTER## error. [EN] Power
    /// supply PSU1 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617244)]
    public class OIDET_DcOut1PSU1Fault : FaultEvent {
    }

    /* OIDET_DcOut2PSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, DC output ##COUNTER## error. [EN] Power
    /// supply PSU1 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617245)]
    public class OIDET_DcOut2PSU1Fault : FaultEvent {
    }

    /* DET_AudioLifelinePSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, lifeline audio error. [EN] Power supply
    /// PSU1 error - Lifeline audio error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617246)]
    public class DET_AudioLifelinePSU1Fault : FaultEvent {
    }

    /* DET_AccSupplyPSU1Fault */
    /// <summary>
    /// Power supply fault for PSU1, Accessory Power Supply error. [EN]
    /// Accessory power PSU1 error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617247)]
    public class DET_AccSupplyPSU1Fault : FaultEvent {
    }

    /* OIDET_MainsAbsentPSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, main power missing. [EN] Power supply PSU2
    /// error - Main power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617248)]
    public class OIDET_MainsAbsentPSU2Fault : FaultEvent {
    }

    /* OIDET_BackupAbsentPSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, backup power missing. [EN] Power supply
    /// PSU2 error - Backup power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617249)]
    public class OIDET_BackupAbsentPSU2Fault : FaultEvent {
    }

    /* OIDET_DcOut1PSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, DC output ##COUNTER## error. [EN] Power
    /// supply PSU2 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617250)]
    public class OIDET_DcOut1PSU2Fault : FaultEvent {
    }

    /* OIDET_DcOut2PSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, DC output ##COUNTER## error. [EN] Power
    /// supply PSU2 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617251)]
    public class OIDET_DcOut2PSU2Fault : FaultEvent {
    }

    /* DET_AudioLifelinePSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, lifeline audio error. [EN] Power supply
    /// PSU2 error - Lifeline audio error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617252)]
    public class DET_AudioLifelinePSU2Fault : FaultEvent {
    }

    /* DET_AccSupplyPSU2Fault */
    /// <summary>
    /// Power supply fault for PSU2, Accessory Power Supply error. [EN]
    /// Accessory power PSU2 error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617253)]
    public class DET_AccSupplyPSU2Fault : FaultEvent {
    }

    /* OIDET_MainsAbsentPSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, main power missing. [EN] Power supply PSU3
    /// error - Main power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617254)]
    public class OIDET_MainsAbsentPSU3Fault : FaultEvent {
    }

    /* OIDET_BackupAbsentPSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, backup power missing. [EN] Power supply
    /// PSU3 error - Backup power missing.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617255)]
    public class OIDET_BackupAbsentPSU3Fault : FaultEvent {
    }

    /* OIDET_DcOut1PSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, DC output ##COUNTER## error. [EN] Power
    /// supply PSU3 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617256)]
    public class OIDET_DcOut1PSU3Fault : FaultEvent {
    }

    /* OIDET_DcOut2PSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, DC output ##COUNTER## error. [EN] Power
    /// supply PSU3 error - DC output ##COUNTER## error.
    /// ##COUNTER## = 1, 2 [depending on PSU ##ID##: 1 or 2 output levels]
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617257)]
    public class OIDET_DcOut2PSU3Fault : FaultEvent {
    }

    /* DET_AudioLifelinePSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, lifeline audio error. [EN] Power supply
    /// PSU3 error - Lifeline audio error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617258)]
    public class DET_AudioLifelinePSU3Fault : FaultEvent {
    }

    /* DET_AccSupplyPSU3Fault */
    /// <summary>
    /// Power supply fault for PSU3, Accessory Power Supply error. [EN]
    /// Accessory power PSU3 error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617259)]
    public class DET_AccSupplyPSU3Fault : FaultEvent {
    }

    /* DET_AmpAcc18VFault */
    /// <summary>
    /// Supply voltage error on amplifier 'A'. [EN] Supply voltage error of
    /// amplifier ##COUNTER##.
    /// ##COUNTER## = 1 (numbering starts at 1)
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617260)]
    public class DET_AmpAcc18VFault : FaultEventWithSeverity {
    }


    /* DET_AmpSpareInternalFault */
    /// <summary>
    /// Offset voltage error on amplifier 'A'. [EN] Offset voltage error of
    /// amplifier ##COUNTER##.
    /// ##COUNTER## = 1 (numbering starts at 1)
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617261)]
    public class DET_AmpSpareInternalFault : FaultEventWithSeverity {
    }


    /* DET_AmpChannelOverloadFault */
    /// <summary>
    /// Overload error on amplifier 'A'. [EN] Overload error of amplifier
    /// ##COUNTER##.
    /// ##COUNTER## = 1 (numbering starts at 1)
    /// </summary>

    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617262)]
    public class DET_AmpChannelOverloadFault : FaultEventWithSeverity {
    }


    /* DET_PowerMainsSupplyFault */
    /// <summary>
    /// Main power supply error. [EN] Main power supply error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617263)]
    public class DET_PowerMainsSupplyFault : FaultEvent {
    }

    /* DET_PowerBackupSupplyFault */
    /// <summary>
    /// Backup power supply error. [EN] Backup power supply error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617264)]
    public class DET_PowerBackupSupplyFault : FaultEvent {
    }

    /* DET_ChargerSupplyVoltageTooLowFault */
    /// <summary>
    /// Charger power supply error. [EN] Charger power supply error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617265)]
    public class DET_ChargerSupplyVoltageTooLowFault : FaultEvent {
    }

    /* DET_BatteryOvervoltageFault */
    /// <summary>
    /// Battery over-voltage error. [EN] Battery over-voltage error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617266)]
    public class DET_BatteryOvervoltageFault : FaultEvent {
    }

    /* DET_BatteryUndervoltageFault */
    /// <summary>
    /// Battery under-voltage error. [EN] Battery under-voltage error.
    /// </summary>
    //!!! IMPORTANT !!! as this is a derived call the ClassId attribute __must__ be explicitly specified
    [ClassId(4617267)]
    public class DET_BatteryUndervoltageFault : FaultEvent {
    }
    #endregion
}
