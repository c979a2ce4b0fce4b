/*
 * Declares the value sets for the Open Interface code: two families of error codes, event action
 * kinds, alarm, call, resource, unit and virtual control input states, and the numeric identifiers
 * of diagnostic event types, event originators and message types. None of these types holds logic.
 * A member without an explicit value takes the previous member's value plus one, or zero if it
 * comes first. Inserting or reordering such members therefore renumbers every member after them,
 * while members with explicit values keep their numbers wherever they sit.
 */
using System;

namespace Ixdalin.Brivavia.OpenInterface {

/// <summary>
/// Apart from ERROR_OK at zero, the codes run consecutively from 0x44E000 to 0x44E009, so a new
/// code would naturally take 0x44E00A.
/// </summary>
public enum OI_ERROR
{
    ERROR_OK = 0,
    ERROR_INVALID_PARAMETERS =      0x44E000,
    ERROR_INTERNAL =                0x44E001,
    ERROR_INVALID_MESSAGE_LENGTH =  0x44E002,
    ERROR_UNEXPECTED_COMMAND_TYPE = 0x44E003,
    ERROR_TOO_MUCH_UNMARSHAL_DATA = 0x44E004,
    ERROR_MUST_LOGIN_FIRST =        0x44E005,
    ERROR_INVALID_MESSAGETYPE =     0x44E006,
    ERROR_STRING_TOO_LONG =         0x44E007,
    ERROR_UNEXPECTED_END =          0x44E008,
    ERROR_CALL_NO_LONGER_EXISTS =   0x44E009
};

// Type of event notification
public enum TOIActionType
{
    /// <summary>
    /// Implicit values 0 to 7 in declaration order, so OIACT_EXISTING is 6 and OIACT_EXISTING_LAST
    /// is 7; a member added in the middle would shift both.
    /// </summary>
    OIACT_NEW,
    OIACT_ACKNOWLEDGED,
    OIACT_RESOLVED,
    OIACT_RESET,
    OIACT_UPDATED,
    OIACT_REMOVED,
	OIACT_EXISTING,
	OIACT_EXISTING_LAST
};

// Alarm
//------------------------

// Type of alarm
public enum TOIAlarmType
{
    /// <summary>
    /// OIAT_EVAC is 0 and OIAT_FAULT is 1.
    /// </summary>
    OIAT_EVAC, 
    OIAT_FAULT
};

// Alarm state
public enum TOIAlarmState
{
    /// <summary>
    /// Values 0, 1 and 2 in declaration order.
    /// </summary>
    OIAS_ACTIVE, 
    OIAS_ACKNOWLEDGED, 
    OIAS_INACTIVE 
};

// Call
//----------------------

// Call output handling
public enum TOICallOutputHandling
{
    /// <summary>
    /// Values 0 to 2; OICOH_STACKED is 2.
    /// </summary>
    OICOH_PARTIAL,      
    OICOH_NON_PARTIAL,  
    OICOH_STACKED       
};

// Priority
public enum TOICallPriority
{
    /// <summary>
    /// The members are only the bounds of three bands. Each maximum sits one below the next minimum
    /// (31/32, 223/224), so the bands tile 0 to 255 without overlap. Any priority in between, for
    /// example 100, has no named member and falls in the call band because 32 &lt;= 100 &lt;= 223.
    /// </summary>
    OI_MIN_PRIORITY_BGM = 0,
    OI_MAX_PRIORITY_BGM = 31,

    OI_MIN_PRIORITY_CALL = 32,
    OI_MAX_PRIORITY_CALL = 223,

    OI_MIN_PRIORITY_ALARM = 224,
    OI_MAX_PRIORITY_ALARM = 255
};

// Stacking
public enum TOICallStackingMode
{
    /// <summary>
    /// OICSM_WAIT_FOR_ALL is 0 and OICSM_WAIT_FOR_EACH is 1.
    /// </summary>
    OICSM_WAIT_FOR_ALL,   
    OICSM_WAIT_FOR_EACH   
};

// Call State
public enum TOICallState
{
    /// <summary>
    /// Implicit values 0 to 8: OICS_START is 0, OICS_END 5, OICS_ABORT 6, OICS_IDLE 7 and
    /// OICS_REPLAY 8.
    /// </summary>
    OICS_START,
    OICS_STARTCHIME,
    OICS_MESSAGES,
    OICS_LIVESPEECH,
    OICS_ENDCHIME,
    OICS_END,
    OICS_ABORT,
    OICS_IDLE,
    OICS_REPLAY
};

// Call stopped reason
public enum TOICallStopReason
{
    /// <summary>
    /// Values 0 to 4, with OICSR_UNKNOWN last at 4.
    /// </summary>
    OICSR_ORIGINATOR,
    OICSR_RESOURCE_LOST,
    OICSR_SYSTEM,
    OICSR_STOPCOMMAND,
    OICSR_UNKNOWN
};

// Call timing
public enum TOICallTiming
{
    /// <summary>
    /// OICTM_IMMEDIATE is 0, OICTM_TIME_SHIFTED 1 and OICTM_MONITORED 2.
    /// </summary>
    OICTM_IMMEDIATE,
    OICTM_TIME_SHIFTED,
    OICTM_MONITORED
};

// Chip type
public enum TOIChipType
{
    /// <summary>
    /// OICT_UNKNOWN is 3 and is not the last member; OICT_OICCB, OICT_REMOTE and OICT_OMNEO follow
    /// as 4, 5 and 6.
    /// </summary>
    OICT_MMP,
    OICT_MAINCPU,
    OICT_CNM,
    OICT_UNKNOWN,
    OICT_OICCB,
    OICT_REMOTE,
    OICT_OMNEO
};

// Diagnose Event Group
public enum TOIDiagEventGroup
{
	/// <summary>
	/// The three groups take 0, 1 and 2. The unknown group is fixed at -1, outside that run, so
	/// groups appended later cannot collide with it.
	/// </summary>
	OIDEG_CALLEVENTGROUP,
	OIDEG_GENERALEVENTGROUP,
	OIDEG_FAULTEVENTGROUP,
	OIDEG_UNKNOWNDIAGEVENTGROUP = -1
};

// Diagnose Event State
public enum TOIDiagEventState
{
	/// <summary>
	/// Values 0 to 3; OIDES_RESET is 3.
	/// </summary>
	OIDES_NEW,
	OIDES_ACKNOWLEDGED,
	OIDES_RESOLVED,
	OIDES_RESET
};

// Diagnose Event
public enum TOIDiagEventType
{
    /// <summary>
    /// Every value is 0x467000 plus an offset. The offsets fall in three blocks: 0x105-0x108,
    /// 0x202-0x218 and 0x301-0x338. Because each value is written out in hex, the offset comments
    /// beside some members are not used by the compiler and must be kept in step by hand.
    /// </summary>
    OIDET_BaseDiagEvent = 0x467000,// = PR_CLASS_20_ID_START,  
    OIDET_CallChangeResourceV2 =	0x467105,//=(OIDET_BaseDiagEvent + 261),  
    OIDET_CallEndV2 =               0x467106,// = (OIDET_BaseDiagEvent + 262),  
    OIDET_CallStartV2 =             0x467107,// = (OIDET_BaseDiagEvent + 263),  
    OIDET_CallTimeoutV2 =           0x467108,// = (OIDET_BaseDiagEvent + 264),  
    OIDET_BoosterSpareSwitch =      0x467202,// = (OIDET_BaseDiagEvent + 514),  
    OIDET_BoosterSpareSwitchReturn =0x467203,// = (OIDET_BaseDiagEvent + 515),  
    OIDET_EvacAcknowledge =         0x467204,// = (OIDET_BaseDiagEvent + 516),  
    OIDET_EvacReset =               0x467205,// = (OIDET_BaseDiagEvent + 517),  
    OIDET_EvacSet =                 0x467206,// = (OIDET_BaseDiagEvent + 518),  
    OIDET_MostHalfPowerModeStart =  0x467207,// = (OIDET_BaseDiagEvent + 519),  
    OIDET_MostHalfPowerModeEnd =    0x467208,// = (OIDET_BaseDiagEvent + 520),  
    OIDET_NCStartup =               0x467209,// = (OIDET_BaseDiagEvent + 521),  
    OIDET_OpenInterfaceConnect =    0x46720A,// = (OIDET_BaseDiagEvent + 522),  
    OIDET_OpenInterfaceDisconnect = 0x46720B,// = (OIDET_BaseDiagEvent + 523),  
    /// <summary>
    /// Offsets 0x20C and 0x20D have no member; the run resumes here at 0x20E, which is 526.
    /// </summary>
    OIDET_UnitConnect =             0x46720E,// = (OIDET_BaseDiagEvent + 526),  
    OIDET_CallLoggingSuspended =             0x46720F,// = (OIDET_BaseDiagEvent + 527),  
    OIDET_CallLoggingResumed =             0x467210,// = (OIDET_BaseDiagEvent + 528), 
    OIDET_BoosterSpareSwitch2 =      0x467211,// = (OIDET_BaseDiagEvent + 529),  
    OIDET_BoosterSpareSwitchReturn2 =0x467212,// = (OIDET_BaseDiagEvent + 530),  
    OIDET_UserLogIn =                0x467213,// = (OIDET_BaseDiagEvent + 531),  
    OIDET_UserLogOut =               0x467214,// = (OIDET_BaseDiagEvent + 532)  
    /// <summary>
    /// These entries carry no offset comment but continue the run. 0x467215 is the base plus 0x215,
    /// which is 533, one past OIDET_UserLogOut at 532.
    /// </summary>
    OIDET_UserLogInFailed =          0x467215,
    OIDET_OpenInterfaceConnectFailed =          0x467216,
    OIDET_BackupPowerModeStart =          0x467217,
    OIDET_BackupPowerModeEnd =          0x467218,
	/// <summary>
	/// Third block: 0x467301 is the base plus 0x301, which is 769. From here each member is one
	/// above the previous, up to 0x467338 at the end.
	/// </summary>
	OIDET_AmpFailure =				0x467301,
	OIDET_AmpFailureOrOverload =	0x467302,
	OIDET_AmpGroundShort =			0x467303,
	OIDET_AmpOverheat =				0x467304,
	OIDET_AmpOverheatMute =			0x467305,
	OIDET_AmpOverload =				0x467306,
	OIDET_AmpShortCircuit =			0x467307,
	OIDET_AudioPathSupervision =	0x467308,
	OIDET_BoosterStandBy =			0x467309,
	OIDET_CallStationExtension =	0x46730A,
	OIDET_CobraNetInterface =		0x46730B,
	OIDET_CobraNetNetwork =			0x46730C,
	OIDET_ConfigurationFile =		0x46730D,
	OIDET_ConfigurationVersion =	0x46730E,
	OIDET_EolFailure =				0x46730F,
	OIDET_FlashCardChecksum =		0x467310,
	OIDET_FlashCardMissing =		0x467311,
	OIDET_IllegalConfiguration =	0x467312,
	OIDET_LineShortCircuit =		0x467313,
	OIDET_MemoryError =				0x467314,
	OIDET_MicrophoneSupervision =	0x467315,
	OIDET_PilotToneCalibration =	0x467316,
	OIDET_PowerBackupSupply =		0x467317,
	OIDET_PowerMainsSupply =		0x467318,
	OIDET_PrerecordedMessagesNames =0x467319,
	OIDET_RedundantRingBroken =		0x46731A,
	OIDET_SystemInputContact =		0x46731B,
	OIDET_UnitMissing =				0x46731C,
	OIDET_UnitNotConfigured =		0x46731D,
	OIDET_UnitReset =				0x46731E,
	OIDET_UnitUnknownType =			0x46731F,
	OIDET_UserInjectedFault =		0x467320,
	OIDET_WLSBoard =				0x467321,
	OIDET_EndOfLineSupervision =	0x467322,
	OIDET_LoudSpeakerSupervision =	0x467323,
	OIDET_IncompatibleHWVersion =	0x467324,
	OIDET_RemotePowerSupply =		0x467325,
	OIDET_RemoteBackupPowerSupply =	0x467326,
	OIDET_RemoteConnection =		0x467327,
	OIDET_PowerBackupSupply2 =		0x467328,
	OIDET_PowerMainsSupply2 =		0x467329,
	OIDET_GroupAFault =				0x46732A,
	OIDET_GroupBFault =				0x46732B,
	OIDET_ClassASwitchOver =		0x46732C,
	OIDET_HundredVLineFault =		0x46732D,
	OIDET_Wls2CcbSyncError =		0x46732E,
	OIDET_AmpMissing =          0x46732F,
	OIDET_InvalidFWVersion =          0x467330,
	OIDET_RedundantPowerFault =          0x467331,
	OIDET_LineInputSupervision =          0x467332,
	OIDET_WLSBoardMainSpare =          0x467333,
	/// <summary>
	/// OIDET_NoFaults is numbered inside the same consecutive block as the fault types around it.
	/// </summary>
	OIDET_NoFaults =          0x467334,
	OIDET_ZoneLineFault =          0x467335,
	OIDET_OmneoInterface =          0x467336,
	OIDET_OmneoNetwork =          0x467337,
	/// <summary>
	/// The trailing comma after the last member is accepted by C#.
	/// </summary>
	OIDET_AmpFanFault =          0x467338,
};

// Error codes
public enum TOIErrorCode
{
    /// <summary>
    /// Implicit values 0 to 16. The names overlap OI_ERROR, but the numbers do not match.
    /// OIERROR_CALL_NO_LONGER_EXISTS is 14 while ERROR_CALL_NO_LONGER_EXISTS is 0x44E009, so
    /// converting between the two enums takes an explicit mapping, not a cast.
    /// </summary>
    OIERROR_OK, 
    OIERROR_ALREADY_BUSY, 
    OIERROR_ALREADY_LOGGED_IN, 
    OIERROR_ALREADY_REGISTERED, 
    OIERROR_BAD_CREDENTIALS, 
    OIERROR_BUFFER_TOO_SMALL, 
    OIERROR_INTERNAL_ERROR, 
    OIERROR_INVALID_PARAMETERS, 
    OIERROR_NO_CONNECTION, 
    OIERROR_NOT_REGISTERED,
    OIERROR_UNABLE_TO_MAKE_CONNECTION,
    OIERROR_FUNCTION_NOT_SUPPORTED_BY_SERVER,
	OIERROR_FUNCTION_NOT_SUPPORTED_BY_DIAGEVENT_TYPE,
	OIERROR_FUNCTION_NOT_SUPPORTED_BY_EVENT_ORIGINATOR_TYPE,
    OIERROR_CALL_NO_LONGER_EXISTS,
    OIERROR_NO_RESPONSE_RECEIVED,
    OIERROR_PROTOCOL_ERROR_UNEXPECTED_END
};

// Event originator
public enum TOIEventOriginator
{
    /// <summary>
    /// Only the first member is explicit. The rest count up from it, so OIEOT_UnitEventOriginator
    /// is 0x477003 and OIEOT_UserEventOriginator, the eighth member, is 0x477009.
    /// </summary>
    OIEOT_NoEventOriginator = 0x477002,// = OIEOT_START,                 
    OIEOT_UnitEventOriginator,                
    OIEOT_OpenInterfaceEventOriginator,  
    OIEOT_ControlInputEventOriginator,  
    OIEOT_AudioOutputEventOriginator,  
    OIEOT_AudioInputEventOriginator,   
    OIEOT_UnitMenuEventOriginator,     
    OIEOT_UserEventOriginator          

}; 

// Message Type
public enum TOIMessageType
{
    /// <summary>
    /// Every value is 0x447000 plus an offset from 2 to 72, written out in hex. Offset 1 has no
    /// member, so the first usable identifier is OIMET_Login at 0x447002.
    /// </summary>
    OIMET_BaseMessageType = 0x447000,// = PR_OIP_CLASS_ID_START,   
    
    OIMET_Login =                  0x447002,// = (OIMET_BaseMessageType + 2),     
    OIMET_StartCall =              0x447003,// = (OIMET_BaseMessageType + 3),     
    OIMET_StopCall =               0x447004,// = (OIMET_BaseMessageType + 4),     
    OIMET_AbortCall =              0x447005,// = (OIMET_BaseMessageType + 5),     
    OIMET_AddToCall =              0x447006,// = (OIMET_BaseMessageType + 6),     
    OIMET_RemoveFromCall =         0x447007,// = (OIMET_BaseMessageType + 7),     
    OIMET_AckAllFaults =           0x447008,// = (OIMET_BaseMessageType + 8),     
    OIMET_ResetAllFaults =         0x447009,// = (OIMET_BaseMessageType + 9),     
    OIMET_AckEvacAlarm =           0x44700A,// = (OIMET_BaseMessageType + 10),    
    OIMET_ResetEvacAlarm =         0x44700B,// = (OIMET_BaseMessageType + 11),    
    OIMET_SetDateAndTime =         0x44700C,// = (OIMET_BaseMessageType + 12),    
    OIMET_SetSubscriptionAlarm =   0x44700D,// = (OIMET_BaseMessageType + 13),    
    OIMET_SetSubscriptionResources=0x44700E,// = (OIMET_BaseMessageType + 14),    
    OIMET_GetNcoVersion =          0x44700F,// = (OIMET_BaseMessageType + 15),    
    
    OIMET_IncrementBgmVolume =     0x447010,// = (OIMET_BaseMessageType + 16),    
    OIMET_DecrementBgmVolume =     0x447011,// = (OIMET_BaseMessageType + 17),    
    OIMET_SetBgmVolume =           0x447012,// = (OIMET_BaseMessageType + 18),    

    OIMET_AddBgmRouting =          0x447013,// = (OIMET_BaseMessageType + 19),    
    OIMET_RemoveBgmRouting =       0x447014,// = (OIMET_BaseMessageType + 20),    
    OIMET_SetBgmRouting =          0x447015,// = (OIMET_BaseMessageType + 21),    

    OIMET_SetSubscriptionBgmRouting =0x447016,// = (OIMET_BaseMessageType + 22),    
    OIMET_ReportFault =            0x447017,// = (OIMET_BaseMessageType + 23),    
    OIMET_ResolveFault =           0x447018,// = (OIMET_BaseMessageType + 24),    
    OIMET_AckFault =               0x447019,// = (OIMET_BaseMessageType + 25),    
    OIMET_ResetFault =             0x44701A,// = (OIMET_BaseMessageType + 26),    
    OIMET_SetSubscriptionEvents =  0x44701B,// = (OIMET_BaseMessageType + 27),    
    OIMET_Response =               0x44701C,// = (OIMET_BaseMessageType + 28),    
    OIMET_ResponseCallId =         0x44701D,// = (OIMET_BaseMessageType + 29),    
    OIMET_ResponseGetNcoVersion =  0x44701E,// = (OIMET_BaseMessageType + 30),    
    OIMET_ResponseReportFault =    0x44701F,// = (OIMET_BaseMessageType + 31),    
    
    OIMET_ResponseProtocolError =  0x447020,// = (OIMET_BaseMessageType + 32),    
    /// <summary>
    /// Offset 0x21 (33) has no member, so the values jump from 0x447020 to 0x447022.
    /// </summary>
    OIMET_NotifyAlarm =            0x447022,// = (OIMET_BaseMessageType + 34),    
    OIMET_NotifyCall =             0x447023,// = (OIMET_BaseMessageType + 35),    
    OIMET_NotifyResources =        0x447024,// = (OIMET_BaseMessageType + 36),    
    OIMET_NotifyBgmRouting =       0x447025,// = (OIMET_BaseMessageType + 37),    
    OIMET_NotifyDiagEvent =        0x447026,// = (OIMET_BaseMessageType + 38),    
    OIMET_KeepAlive =              0x447027,// = (OIMET_BaseMessageType + 39),    
    OIMET_CreateCall =             0x447028,// = (OIMET_BaseMessageType + 40),    
    OIMET_StartCreatedCall =       0x447029,// = (OIMET_BaseMessageType + 41),    
    OIMET_GetZoneNames =           0x44702A,// = (OIMET_BaseMessageType + 42),    
    OIMET_GetZoneGroupNames =      0x44702B,// = (OIMET_BaseMessageType + 43),    
    OIMET_GetMessageNames =        0x44702C,// = (OIMET_BaseMessageType + 44),    
    OIMET_GetChimeNames =          0x44702D,// = (OIMET_BaseMessageType + 45),    
    OIMET_GetAudioInputNames =     0x44702E,// = (OIMET_BaseMessageType + 46),    
    OIMET_GetBgmChannelNames =     0x44702F,// = (OIMET_BaseMessageType + 47),    
    OIMET_GetConfigId =            0x447030,// = (OIMET_BaseMessageType + 48),    
    OIMET_SetSubscriptionBgmVolume=0x447031,// = (OIMET_BaseMessageType + 49),    
    OIMET_ResponseConfigId =       0x447032,// = (OIMET_BaseMessageType + 50),    
    OIMET_ResponseNames =          0x447033,// = (OIMET_BaseMessageType + 51),    
    OIMET_NotifyBgmVolume =        0x447034,// = (OIMET_BaseMessageType + 52),    
    OIMET_IncrementBgmChannelVolume=0x447035,// = (OIMET_BaseMessageType + 53),    
    OIMET_DecrementBgmChannelVolume=0x447036,// = (OIMET_BaseMessageType + 54),    
    OIMET_CreateCallEx =           0x447037,// = (OIMET_BaseMessageType + 55),    
    OIMET_CancelAll =              0x447038,// = (OIMET_BaseMessageType + 56),    
    OIMET_CancelLast =             0x447039,// = (OIMET_BaseMessageType + 57),    
    OIMET_ToggleBgmRouting =       0x44703A,// = (OIMET_BaseMessageType + 58),    
    OIMET_ResetEvacAlarmEx =       0x44703B,// = (OIMET_BaseMessageType + 59),    
    /// <summary>
    /// From here on the offset comments lose their trailing comma but still match the hex values:
    /// 0x3C is 60 and 0x48 is 72.
    /// </summary>
    OIMET_SetSubscriptionResourceFaultState =    0x44703C,// = (OIMET_BaseMessageType + 60)
    OIMET_NotifyResourceFaultState =             0x44703D,// = (OIMET_BaseMessageType + 61)

    OIMET_CreateCallEx2 =					0x44703E,// = (OIMET_BaseMessageType + 62)
	
	OIMET_ActivateVirtualControlInput =			0x44703F,//(OIMET_BaseMessageType + 63)
	OIMET_DeactivateVirtualControlInput =		0x447040,// = (OIMET_BaseMessageType + 64)
	OIMET_SetSubscriptionUnitCount =			0x447041,// = (OIMET_BaseMessageType + 65)
	OIMET_SetSubscriptionVirtualControlInputs =	0x447042,// = (OIMET_BaseMessageType + 66)
	OIMET_GetVirtualControlInputNames =			0x447043,// = (OIMET_BaseMessageType + 67)
	OIMET_NotifyUnitCount =						0x447044,// = (OIMET_BaseMessageType + 68)
	OIMET_NotifyVirtualControlInputState =		0x447045,// = (OIMET_BaseMessageType + 69),
	OIMET_GetConfiguredUnits =					0x447046,// = (OIMET_BaseMessageType + 70)
	OIMET_GetConnectedUnits =					0x447047,// = (OIMET_BaseMessageType + 71)
	OIMET_ResponseUnits =						0x447048,// = (OIMET_BaseMessageType + 72)
			
}; 

// Resource fault state
public enum TOIResourceFaultState
{
	/// <summary>
	/// OIRS_OK and OIRS_FAULT share the OIRS_ prefix with TOIResourceState, but enum members are
	/// scoped to their enum, so they must be written qualified. OIRS_OK and OIRS_FREE are both 0.
	/// </summary>
	OIRS_OK, 
	OIRS_FAULT
};

// Resource state
public enum TOIResourceState
{
    /// <summary>
    /// OIRS_FREE is 0 and OIRS_INUSE is 1.
    /// </summary>
    OIRS_FREE, 
    OIRS_INUSE
};

// Unittype
public enum TOIUnitType
{ 
	/// <summary>
	/// OIUT_UNKNOWN is 6 and sits in the middle; OIUT_MCI and OIUT_CRF follow as 7 and 8.
	/// </summary>
	OIUT_CST, 
	OIUT_NC, 
	OIUT_BST, 
	OIUT_AIO, 
	OIUT_POFGOF, 
	OIUT_CEX, 
	OIUT_UNKNOWN,
	OIUT_MCI,
	OIUT_CRF
};

/// <summary>
/// OIVCI_STOP is 0 and OIVCI_ABORT is 1.
/// </summary>
public enum TOIVirtualControlInputDeactivation
{
	OIVCI_STOP, 
	OIVCI_ABORT
};

/// <summary>
/// OIVCIS_INACTIVE is 0 and OIVCIS_ACTIVE is 1.
/// </summary>
public enum TOIVirtualControlInputState 
{
	OIVCIS_INACTIVE, 
	OIVCIS_ACTIVE
};

}
