using System;

namespace Ixdalin.PRAESENSA.OpenInterface
{
// OI ERRORS
/// <summary>
/// All possible OpenInterface Errors
/// </summary>
public enum OI_ERROR
{
	/// <summary>All OK</summary>
	ERROR_OK						= 0,	
	/// <summary>Constraints on method parameters</summary>
	ERROR_INVALID_PARAMETERS		= 0x44E000,
	/// <summary>Unspecified internal error</summary>
	ERROR_INTERNAL					= 0x44E001,
	/// <summary>Incorrect message structure/length</summary>
	ERROR_INVALID_MESSAGE_LENGTH	= 0x44E002,
	/// <summary>Received message not expected at the moment</summary>
	ERROR_UNEXPECTED_COMMAND_TYPE	= 0x44E003,
	/// <summary>Overall stack message received with not all data unmarshalled yet</summary>
	ERROR_TOO_MUCH_UNMARSHAL_DATA	= 0x44E004,
	/// <summary>Must do a Login call first, before executing the call</summary>
	ERROR_MUST_LOGIN_FIRST			= 0x44E005,
	/// <summary>Messagetype is not supported / valid for the current state of class</summary>
	ERROR_INVALID_MESSAGETYPE		= 0x44E006,
	/// <summary>Recorded string is too long to be saved in buffer</summary>
	ERROR_STRING_TOO_LONG			= 0x44E007,
	/// <summary>Message has ended before all data was unmarshalled</summary>
	ERROR_UNEXPECTED_END			= 0x44E008,
	/// <summary>Call no longer exists</summary>
	ERROR_CALL_NO_LONGER_EXISTS		= 0x44E009	
}

// OI ALARMSTATE
/// <summary>
/// All possible OpenInterface Alarm states
/// </summary>
public enum TOIAlarmState
{
	/// <summary>Active</summary>
	OIAS_ACTIVE			= 0,
	/// <summary>Acknowledged</summary>
	OIAS_ACKNOWLEDGED	= 1,
	/// <summary>Inactive</summary>
	OIAS_INACTIVE		= 2
}

// OI ALARMS
/// <summary>
/// All possible OpenInterface Alarm types
/// </summary>
public enum TOIAlarmType
{
	/// <summary>Evacuation</summary>
	OIAT_EVAC		= 0,
	/// <summary>Fault</summary>
	OIAT_FAULT		= 1	
}
// OI DIAGEVENTS
/// <summary>
/// All possible OpenInterface Diag Event types
/// </summary>
public enum TOIDiagEventType
{ 	
	/// <summary>Base DiagEvent</summary>
	OIDET_BaseDiagEvent						= 0x467000,
	/// <summary>Change of resource in the middle of a call</summary>
	OIDET_CallChangeResourceV2				= 0x467105,
	/// <summary>A call has ended</summary>
	OIDET_CallEndV2							= 0x467106,
	/// <summary>A call has started</summary>
	OIDET_CallStartV2						= 0x467107,
	/// <summary>A call has timed out</summary>
	OIDET_CallTimeoutV2						= 0x467108,
	/// <summary>A stopped call has been restarted</summary>
	OIDET_CallRestart						= 0x467109,
	/// <summary>A call has finished</summary>
	OIDET_CallComplete						= 0x46710A,
	/// <summary>Resetting (stuck) call</summary>
	OIDET_CallReset							= 0x46710B,
	/// <summary>Acknowledge all alarms</summary>
	OIDET_EvacAcknowledge					= 0x467204,
	/// <summary>Reset / end evacuation</summary>
	OIDET_EvacReset							= 0x467205,
	/// <summary>Start evacuation</summary>
	OIDET_EvacSet							= 0x467206,
	/// <summary>Start up event</summary>
	OIDET_SCStartup							= 0x467209,
	/// <summary>Connection with OpenInterface established</summary>
	OIDET_OpenInterfaceConnect				= 0x46720A,
	/// <summary>Connection with OpenInterface terminated</summary>
	OIDET_OpenInterfaceDisconnect			= 0x46720B,
	/// <summary>Connection with unit esatblished</summary>
	OIDET_UnitConnect						= 0x46720E,
	/// <summary>Event logging has been suspended, because of number of ongoing calls</summary>
	OIDET_CallLoggingSuspended				= 0x46720F,
	/// <summary>Event logging has been resumed</summary>
	OIDET_CallLoggingResumed				= 0x467210,
	/// <summary>A  user has logged in</summary>
	OIDET_UserLogIn							= 0x467213,
	/// <summary>A  user has logged out</summary>
	OIDET_UserLogOut						= 0x467214,
	/// <summary>Login failed</summary>
	OIDET_UserLogInFailed					= 0x467215,
	/// <summary>Connection with OpenInterface failed</summary>
	OIDET_OpenInterfaceConnectFailed		= 0x467216,
	/// <summary>Device entered backup power mode</summary>
	OIDET_BackupPowerModeStart				= 0x467217,
	/// <summary>Device quit backup power mode</summary>
	OIDET_BackupPowerModeEnd				= 0x467218,
	/// <summary>Configuration restored from saved settings</summary>
	OIDET_ConfigurationRestored				= 0x467219,
	/// <summary>Start of call station integrity check procedure</summary>
	OIDET_AudioPathSupervision				= 0x467308,
	/// <summary>CallStation extension event</summary>
	OIDET_CallStationExtension				= 0x46730A,
	/// <summary>Configuration table</summary>
	OIDET_ConfigurationFile					= 0x46730D,
	/// <summary>Configuration ID (file version)</summary>
	OIDET_ConfigurationVersion				= 0x46730E,
	/// <summary>Illegal configuration error is detected</summary>
	OIDET_IllegalConfiguration				= 0x467312,
	/// <summary>Start of microphone integrity check procedure</summary>
	OIDET_MicrophoneSupervision				= 0x467315,
	/// <summary>Prerecorded messages</summary>
	OIDET_PrerecordedMessagesNames			= 0x467319,
	/// <summary>Event to signal input contact status change</summary>
	OIDET_SystemInputContact				= 0x46731B,
	/// <summary>Unit that was configured for device not found on network</summary>
	OIDET_UnitMissing						= 0x46731C,
	/// <summary>Injected fault by user</summary>
	OIDET_UserInjectedFault					= 0x467320,	
	/// <summary>No-faults event</summary>
	OIDET_NoFaults							= 0x467334,
	/// <summary>Zone line fault</summary>
	OIDET_ZoneLineFault						= 0x467335,
	/// <summary>Partially-corrupt prerecorded messages file loaded</summary>
	OIDET_PrerecordedMessagesCorrupt		= 0x467337,
	/// <summary>Network missing event</summary>
	OIDET_NetworkChangeDiagEvent			= 0x467339,
	/// <summary>Device demoted to backup</summary>
	OIDET_DemoteToBackup					= 0x46733A,
	/// <summary>Device has taken control</summary>
	OIDET_InControl							= 0x46733B,
	/// <summary>Amp_48V_A Fault</summary>
	OIDET_Amp48VAFault						= 0x467400,
	/// <summary>Amp_48V_B Fault</summary>
	OIDET_Amp48VBFault						= 0x467401,
	/// <summary>AMP_Channel Fault</summary>
	OIDET_AmpChannelFault					= 0x467402,
	/// <summary>Amp short circuit Line-A Fault</summary>
	OIDET_AmpShortCircuitLineAFault			= 0x467405,
	/// <summary>Amp short circuit Line-B Fault</summary>
	OIDET_AmpShortCircuitLineBFault			= 0x467406,
	/// <summary>EOL failure Line-A Fault</summary>
	OIDET_EolFailureLineAFault				= 0x467407,
	/// <summary>EOL failure Line-B Fault</summary>
	OIDET_EolFailureLineBFault				= 0x467408,
	/// <summary>Fan1 Fault</summary>
	OIDET_Fan1Fault							= 0x467409,
	/// <summary>Fan2 Fault</summary>
	OIDET_Fan2Fault							= 0x46740A,
	/// <summary>Ground short Warning</summary>
	OIDET_GroundShortFault					= 0x46740B,
	/// <summary>Overheat Warning</summary>
	OIDET_OverheatFault						= 0x46740C,
	/// <summary>Unit reset Fault</summary>
	OIDET_UnitResetFault					= 0x46740D,
	/// <summary>Version Fault</summary>
	OIDET_IncompatibleFirmware				= 0x46740E,
	/// <summary>PoE_supply Fault</summary>
	OIDET_PoESupplyFault					= 0x46740F,
	/// <summary>Power supply A Fault</summary>
	OIDET_PowerSupplyAFault					= 0x467410,
	/// <summary>Power supply B Fault</summary>
	OIDET_PowerSupplyBFault					= 0x467411,
	/// <summary>External power warning</summary>
	OIDET_ExternalPowerFault				= 0x467412,
	/// <summary>DC-AUX1 Fault</summary>
	OIDET_DcAux1Fault						= 0x467413,
	/// <summary>DC-AUX2 Fault</summary>
	OIDET_DcAux2Fault						= 0x467414,
	/// <summary>BATT_Short Fault</summary>
	OIDET_BatteryShortFault					= 0x467415,
	/// <summary>BATT_Ri Fault</summary>
	OIDET_BatteryRiFault					= 0x467416,
	/// <summary>BATT_Overheat Fault</summary>
	OIDET_BatteryOverheatFault				= 0x467417,
	/// <summary>No-floating Fault</summary>
	OIDET_BatteryFloatChargeFault			= 0x467418,
	/// <summary>Mains absent(Charger) Fault</summary>
	OIDET_MainsAbsentChargerFault			= 0x467419,
	/// <summary>Mains absent(PowerSupplyUnit-1) Fault</summary>
	OIDET_MainsAbsentPSU1Fault				= 0x46741A,
	/// <summary>Backup absent(PowerSupplyUnit-1) Fault</summary>
	OIDET_BackupAbsentPSU1Fault				= 0x46741B,
	/// <summary>DC-Out1(PowerSupplyUnit-1) Fault</summary>
	OIDET_DcOut1PSU1Fault					= 0x46741C,
	/// <summary>DC-Out2(PowerSupplyUnit-1) Fault</summary>
	OIDET_DcOut2PSU1Fault					= 0x46741D,
	/// <summary>AudioLifeline(PowerSupplyUnit-1) Fault</summary>
	OIDET_AudioLifelinePSU1Fault			= 0x46741E,
	/// <summary>ACC-Supply(PowerSupplyUnit-1) Fault</summary>
	OIDET_AccSupplyPSU1Fault				= 0x46741F,
	/// <summary>Mains absent(PowerSupplyUnit-2) Fault</summary>
	OIDET_MainsAbsentPSU2Fault				= 0x467420,
	/// <summary>Backup absent(PowerSupplyUnit-2) Fault</summary>
	OIDET_BackupAbsentPSU2Fault				= 0x467421,
	/// <summary>DC-Out1(PowerSupplyUnit-2) Fault</summary>
	OIDET_DcOut1PSU2Fault					= 0x467422,
	/// <summary>DC-Out2(PowerSupplyUnit-2) Fault</summary>
	OIDET_DcOut2PSU2Fault					= 0x467423,
	/// <summary>AudioLifeline(PowerSupplyUnit-2) Fault</summary>
	OIDET_AudioLifelinePSU2Fault			= 0x467424,
	/// <summary>ACC-Supply(PowerSupplyUnit-2) Fault</summary>
	OIDET_AccSupplyPSU2Fault				= 0x467425,
	/// <summary>Mains absent(PowerSupplyUnit-3) Fault</summary>
	OIDET_MainsAbsentPSU3Fault				= 0x467426,
	/// <summary>Backup absent(PowerSupplyUnit-3) Fault</summary>
	OIDET_BackupAbsentPSU3Fault				= 0x467427,
	/// <summary>DC-Out1(PowerSupplyUnit-3) Fault</summary>
	OIDET_DcOut1PSU3Fault					= 0x467428,
	/// <summary>DC-Out2(PowerSupplyUnit-3) Fault</summary>
	OIDET_DcOut2PSU3Fault					= 0x467429,
	/// <summary>AudioLifeline(PowerSupplyUnit-3) Fault</summary>
	OIDET_AudioLifelinePSU3Fault			= 0x46742A,
	/// <summary>ACC-Supply(PowerSupplyUnit-3) Fault</summary>
	OIDET_AccSupplyPSU3Fault				= 0x46742B,
	/// <summary>Amp-ACC18V Fault</summary>
	OIDET_AmpAcc18VFault					= 0x46742C,
	/// <summary>AMP-SpareInternal Fault</summary>
	OIDET_AmpSpareInternalFault				= 0x46742D,
	/// <summary>Amp channel overload Fault</summary>
	OIDET_AmpChannelOverloadFault			= 0x46742E,
	/// <summary>Power Mains Supply Fault</summary>
	OIDET_PowerMainsSupplyFault				= 0x46742F,
	/// <summary>Power Backup Supply Fault</summary>
	OIDET_PowerBackupSupplyFault			= 0x467430,
	/// <summary>Charger supply voltage too low Fault</summary>
	OIDET_ChargerSupplyVoltageTooLowFault	= 0x467431,
	/// <summary>Battery Overvoltage Fault</summary>
	OIDET_BatteryOvervoltageFault			= 0x467432,
	/// <summary>Battery undervoltage Fault</summary>
	OIDET_BatteryUndervoltageFault			= 0x467433,
	/// <summary>Media clock Fault</summary>
	OIDET_MediaClockFault					= 0x467434,
	/// <summary>Charger Fault</summary>
	OIDET_ChargerFault						= 0x467435,
	/// <summary>AMP-20V Fault</summary>
	OIDET_Amp20VFault						= 0x467436,
	/// <summary>AMP-PSU Fault</summary>
	OIDET_AmpPsuFault						= 0x467437,
	/// <summary>Network latency Fault</summary>
	OIDET_NetworkLatencyFault				= 0x467438,
	/// <summary>Synchronization Fault</summary>
	OIDET_SynchronizationFault				= 0x467439,
	/// <summary>Audio delay Fault</summary>
	OIDET_AudioDelayFault					= 0x46743A,
	/// <summary>Internal Power Fault</summary>
	OIDET_InternalPowerFault				= 0x46743B,
	/// <summary>Internal communication Fault</summary>
	OIDET_InternalCommunicationFault		= 0x46743C,
	/// <summary>VoIP Fault</summary>
	OIDET_VoIPFault							= 0x46743D,
	/// <summary>Remote output Fault</summary>
	OIDET_RemoteOutputFault					= 0x46743E,
	/// <summary>Remote output loop Fault</summary>
	OIDET_RemoteOutputLoopFault				= 0x46743F,
	/// <summary>Remote output configuration Fault</summary>
	OIDET_RemoteOutputConfigurationFault	= 0x467440,
	/// <summary>License missing Fault</summary>
	OIDET_LicenseFault						= 0x467441,
	/// <summary>Remote system Fault</summary>
	OIDET_RemoteSystemFault					= 0x467442,
	/// <summary>Remote Mains power Fault</summary>
	OIDET_RemoteMainPowerFault				= 0x467443,
	/// <summary>Remote backup power Fault</summary>
	OIDET_RemoteBackupPowerFault			= 0x467444,
	/// <summary>Remote ground Fault</summary>
	OIDET_RemoteGroundFault					= 0x467445,
	/// <summary>Remote Fault</summary>
	OIDET_RemoteFault						= 0x467446,
	/// <summary>Power supply Fault</summary>
	OIDET_PowerSupplyFault					= 0x467447,
	/// <summary>Stacked switch mismatch Fault</summary>
	OIDET_StackedSwitchMismatchFault		= 0x467448,
	/// <summary>Redundant data path Fault</summary>
	OIDET_RedundantDataPathFault			= 0x467449
}

// OI ERRORCODE
/// <summary>
/// All possible OpenInterface Error Codes
/// </summary>
public enum TOIErrorCode
{
	/// <summary>No error</summary>
	OIERROR_OK							= 0x000000,
	/// <summary>User is already logged in</summary>
	OIERROR_ALREADY_LOGGED_IN			= 0x000001,
	/// <summary>Invalid username and/or password</summary>
	OIERROR_BAD_CREDENTIALS				= 0x000002,
	/// <summary>Some unknown internal error has occured</summary>
	OIERROR_INTERNAL_ERROR				= 0x000003,
	/// <summary>Supplied parameters were invalid for handling</summary>
	OIERROR_INVALID_PARAMETERS			= 0x000004,
	/// <summary>No connection was established before sending messages</summary>
	OIERROR_NO_CONNECTION				= 0x000005,
	/// <summary>The client is not registered as a valid client</summary>
	OIERROR_NOT_REGISTERED				= 0x000006,
	/// <summary>Can not make a connection with the Supervisory Controller</summary>
	OIERROR_UNABLE_TO_MAKE_CONNECTION	= 0x000007,
	/// <summary>The Supervisory Controller does not support the function</summary>
	OIERROR_FUNCTION_NOT_SUPPORTED_BY_SERVER	= 0x000008,
	/// <summary>The call no longer exists on the Supervisory Controller</summary>
	OIERROR_CALL_NO_LONGER_EXISTS		= 0x000009,
	/// <summary>The response message from the Supervisory Controller was not received withing the response time</summary>
	OIERROR_NO_RESPONSE_RECEIVED		= 0x00000A,
	/// <summary>The protocol was not handled in a correct way</summary>
	OIERROR_PROTOCOL_ERROR_UNEXPECTED_END	= 0x00000B
}

// OI ACTIONTYPE
/// <summary>
/// All possible OpenInterface Action Types
/// </summary>
public enum TOIActionType
{
	/// <summary>New information</summary>
	OIACT_NEW			= 0x00,
	/// <summary>Acknowledged</summary>
	OIACT_ACKNOWLEDGED	= 0x01,
	/// <summary>Resolved</summary>
	OIACT_RESOLVED		= 0x02,
	/// <summary>Reset</summary>
	OIACT_RESET			= 0x03,
	/// <summary>Updated information</summary>
	OIACT_UPDATED		= 0x04,
	/// <summary>Removed information</summary>
	OIACT_REMOVED		= 0x05,
	/// <summary>Existing information (last message was new)</summary>
	OIACT_EXISTING		= 0x06,
	/// <summary>Last info (about an existing call), last message was resolved</summary>
	OIACT_EXISTING_LAST	= 0x07
}

// OI DIAGEVENTGROUP
/// <summary>
/// All possible OpenInterface Diag Event Group types
/// </summary>
public enum TOIDiagEventGroup
{
	/// <summary>Situations</summary>
	OIDEG_CALLEVENTGROUP	= 0x00,
	/// <summary>Alarms</summary>
	OIDEG_GENERALEVENTGROUP	= 0x01,
	/// <summary>Faults</summary>
	OIDEG_FAULTEVENTGROUP	= 0x02,
	/// <summary>Unknown type</summary>
	OIDEG_UNKNOWNDIAGEVENTGROUP	= -1
}

// OI DIAGEVENTSTATE
/// <summary>
/// All possible OpenInterface Diag Event States
/// </summary>
public enum TOIDiagEventState
{
	/// <summary>New</summary>
	OIDES_NEW			= 0x00,
	/// <summary>Acknowledged</summary>
	OIDES_ACKNOWLEDGED	= 0x01,
	/// <summary>Resolved</summary>
	OIDES_RESOLVED		= 0x02,
	/// <summary>Reset</summary>
	OIDES_RESET			= 0x03
}

// OI STMESSAGETYPE
/// <summary>
/// All possible OpenInterface Message Types
/// </summary>
public enum TOIMessageType
{
	/// <summary>Base message type</summary>
	OIMET_BaseMessageType						= 0x447000,
	/// <summary>Login to OpenInterface</summary>
	OIMET_Login									= 0x447002,
	/// <summary>Stop a call</summary>
	OIMET_StopCall								= 0x447004,
	/// <summary>Abort a call</summary>
	OIMET_AbortCall								= 0x447005,
	/// <summary>Add resources to a call</summary>
	OIMET_AddToCall								= 0x447006,
	/// <summary>Remove resources from a call</summary>
	OIMET_RemoveFromCall						= 0x447007,
	/// <summary>Acknowledge all non-acknowledged faults</summary>
	OIMET_AckAllFaults							= 0x447008,
	/// <summary>Reset all resolved faults</summary>
	OIMET_ResetAllFaults						= 0x447009,
	/// <summary>Acknowledge non-acknowledged evacuation alarm</summary>
	OIMET_AckEvacAlarm							= 0x44700A,
	/// <summary>Set the date and time</summary>
	OIMET_SetDateAndTime						= 0x44700C,
	/// <summary>Set alarm subscription</summary>
	OIMET_SetSubscriptionAlarm					= 0x44700D,
	/// <summary>Set resource subscription</summary>
	OIMET_SetSubscriptionResources				= 0x44700E,
	/// <summary>Request for current NCO version</summary>
	OIMET_GetNcoVersion							= 0x44700F,
	/// <summary>Increment volume of BGM music</summary>
	OIMET_IncrementBgmVolume					= 0x447010,
	/// <summary>Decrement volume of BGM music</summary>
	OIMET_DecrementBgmVolume					= 0x447011,
	/// <summary>Set volume of BGM music</summary>
	OIMET_SetBgmVolume							= 0x447012,
	/// <summary>Add BGM routing</summary>
	OIMET_AddBgmRouting							= 0x447013,
	/// <summary>Remove BGM routing</summary>
	OIMET_RemoveBgmRouting						= 0x447014,
	/// <summary>Set BGM routing</summary>
	OIMET_SetBgmRouting							= 0x447015,
	/// <summary>Set BGM routing subscription</summary>
	OIMET_SetSubscriptionBgmRouting				= 0x447016,
	/// <summary>Report specified fault to Controller</summary>
	OIMET_ReportFault							= 0x447017,
	/// <summary>Resolve reported fault</summary>
	OIMET_ResolveFault							= 0x447018,
	/// <summary>Acknowledge reported fault</summary>
	OIMET_AckFault								= 0x447019,
	/// <summary>Reset reported fault</summary>
	OIMET_ResetFault							= 0x44701A,
	/// <summary>Set event subscription</summary>
	OIMET_SetSubscriptionEvents					= 0x44701B,
	/// <summary>OpenInterface response</summary>
	OIMET_Response								= 0x44701C,
	/// <summary>Response on call creation</summary>
	OIMET_ResponseCallId						= 0x44701D,
	/// <summary>Response on request for current NCO version</summary>
	OIMET_ResponseGetNcoVersion					= 0x44701E,
	/// <summary>Response on reporting a fault</summary>
	OIMET_ResponseReportFault					= 0x44701F,
	/// <summary>Response contains protocol error</summary>
	OIMET_ResponseProtocolError					= 0x447020,
	/// <summary>Notification for alarm, receive if subscribed to alarm</summary>
	OIMET_NotifyAlarm							= 0x447022,
	/// <summary>Message sent for a change in a call</summary>
	OIMET_NotifyCall							= 0x447023,
	/// <summary>Notify resource availability</summary>
	OIMET_NotifyResources						= 0x447024,
	/// <summary>Notify BGM ouput configuration</summary>
	OIMET_NotifyBgmRouting						= 0x447025,
	/// <summary>Notify DiagEvents, receive if subscribed to event</summary>
	OIMET_NotifyDiagEvent						= 0x447026,
	/// <summary>KeepAlive message, only valid for TCP</summary>
	OIMET_KeepAlive								= 0x447027,
	/// <summary>Start a call, created through createEx2</summary>
	OIMET_StartCreatedCall						= 0x447029,
	/// <summary>Request the zone names of the system</summary>
	OIMET_GetZoneNames							= 0x44702A,
	/// <summary>Request the zone group names of the system</summary>
	OIMET_GetZoneGroupNames						= 0x44702B,
	/// <summary>Request the message names of the system</summary>
	OIMET_GetMessageNames						= 0x44702C,
	/// <summary>Request the chime names of the system</summary>
	OIMET_GetChimeNames							= 0x44702D,
	/// <summary>Request the audioinput names of the system</summary>
	OIMET_GetAudioInputNames					= 0x44702E,
	/// <summary>Request the bgmchannel names of the system</summary>
	OIMET_GetBgmChannelNames					= 0x44702F,
	/// <summary>Request the config id</summary>
	OIMET_GetConfigId							= 0x447030,
	/// <summary>Set subscription for volume changes of a BGM music channel</summary>
	OIMET_SetSubscriptionBgmVolume				= 0x447031,
	/// <summary>Response for request of config id</summary>
	OIMET_ResponseConfigId						= 0x447032,
	/// <summary>Response for request of certain names</summary>
	OIMET_ResponseNames							= 0x447033,
	/// <summary>Notification for a volume change of a BGM music channel</summary>
	OIMET_NotifyBgmVolume						= 0x447034,
	/// <summary>Increment the volume of a BGM music channel</summary>
	OIMET_IncrementBgmChannelVolume				= 0x447035,
	/// <summary>Decrement the volume of a BGM music channel</summary>
	OIMET_DecrementBgmChannelVolume				= 0x447036,
	/// <summary>Stop all calls</summary>
	OIMET_CancelAll								= 0x447038,
	/// <summary>Stop last created call</summary>
	OIMET_CancelLast							= 0x447039,
	/// <summary>Toggle BGM routing on/off</summary>
	OIMET_ToggleBgmRouting						= 0x44703A,
	/// <summary>Acknowledge and reset non-acknowledged evacuation alarm</summary>
	OIMET_ResetEvacAlarmEx						= 0x44703B,
	/// <summary>Set resource subscription on unit, device or system</summary>
	OIMET_SetSubscriptionResourceFaultState		= 0x44703C,
	/// <summary>Notify resource fault state availability</summary>
	OIMET_NotifyResourceFaultState				= 0x44703D,
	/// <summary>Create call, extension of combination of CreateCall and CreateCallEx </summary>
	OIMET_CreateCallEx2							= 0x44703E,
	/// <summary>Activate a virtual control input by its name</summary>
	OIMET_ActivateVirtualControlInput			= 0x44703F,
	/// <summary>Deactivate a virtual control input by its name</summary>
	OIMET_DeactivateVirtualControlInput			= 0x447040,
	/// <summary>Subscription for unit count</summary>
	OIMET_SetSubscriptionUnitCount				= 0x447041,
	/// <summary>Subscription for virtual control input (notification)</summary>
	OIMET_SetSubscriptionVirtualControlInputs	= 0x447042,
	/// <summary>Request the virtual control input names of the system</summary>
	OIMET_GetVirtualControlInputNames			= 0x447043,
	/// <summary>Notify unit count (subscription)</summary>
	OIMET_NotifyUnitCount						= 0x447044,
	/// <summary>Notify virtual control input state (subscription)</summary>
	OIMET_NotifyVirtualControlInputState		= 0x447045,
	/// <summary>Request the configured units</summary>
	OIMET_GetConfiguredUnits					= 0x447046,
	/// <summary>Request the connected units</summary>
	OIMET_GetConnectedUnits						= 0x447047,
	/// <summary>Response for request of units</summary>
	OIMET_ResponseUnits							= 0x447048,
	/// <summary>Start command, returning potential warnings when scheduled.</summary>
	OIMET_CreateCallEx3							= 0x447049,
	/// <summary>Protocol version request.</summary>
	OIMET_GetProtocolVersion					= 0x44704A,
	/// <summary>Protocol version response.</summary>
	OIMET_ResponseGetProtocolVersion			= 0x44704B
}

// OI EVENTORIGINATORTYPE
/// <summary>
/// All possible OpenInterface Event Originator Types
/// </summary>
public enum TOIEventOriginatorType
{	
	/// <summary>No event originator</summary>
	OIEOT_NoEventOriginator			= 0x477002,
	/// <summary>Unit event originator</summary>
	OIEOT_UnitEventOriginator		= 0x477003,
	/// <summary>OpenInterface originator</summary>
	OIEOT_OpenInterfaceEventOriginator	= 0x477004,
	/// <summary>Control input originator</summary>
	OIEOT_ControlInputEventOriginator	= 0x477005,
	/// <summary>Audio output event originator</summary>
	OIEOT_AudioOutputEventOriginator= 0x477006,
	/// <summary>Audio input event originator</summary>
	OIEOT_AudioInputEventOriginator	= 0x477007,
	/// <summary>User event originator</summary>
	OIEOT_UserEventOriginator		= 0x477009,
	/// <summary>Network event originator</summary>
	OIEOT_NetworkEventOriginator	= 0x47700A,
	/// <summary>Stacked unit event originator</summary>
	OIEOT_StackedUnitEventOriginator= 0x47700B	
}

// OI CALLPRIORITY
/// <summary>
/// All possible OpenInterface Call Priority values
/// </summary>
public enum TOICallPriority
{
	/// <summary>Out of range</summary>
	OI_MIN_PRIORITY_BGM		= 0,
	/// <summary>Out of range</summary>
	OI_MAX_PRIORITY_BGM		= 31,
	/// <summary>Lowest call priority</summary>
	OI_MIN_PRIORITY_CALL	= 32,
	/// <summary>Highest call priority</summary>
	OI_MAX_PRIORITY_CALL	= 223,
	/// <summary>Lowest alarm priority</summary>
	OI_MIN_PRIORITY_ALARM	= 224,
	/// <summary>Highest alarm priority</summary>
	OI_MAX_PRIORITY_ALARM	= 255
}

// OI CALLSTATE
/// <summary>
/// All possible OpenInterface Call Stater types
/// </summary>
public enum TOICallState
{	
	/// <summary>Call is started</summary>
	OICS_START		= 0x00,
	/// <summary>Call has started, launch chimes message</summary>
	OICS_STARTCHIME	= 0x01,
	/// <summary>Pre-recoded message announcement has started</summary>
	OICS_MESSAGES	= 0x02,
	/// <summary>Live-speech announcement has started</summary>
	OICS_LIVESPEECH	= 0x03,
	/// <summary>Launch end-chime pre-recorded message</summary>
	OICS_ENDCHIME	= 0x04,
	/// <summary>Call is finished</summary>
	OICS_END		= 0x05,
	/// <summary>Call is aborted</summary>
	OICS_ABORT		= 0x06,
	/// <summary>Call is idle, ready for starting</summary>
	OICS_IDLE		= 0x07,
	/// <summary>Call is replaying</summary>
	OICS_REPLAY		= 0x08
}

// OI CALLSTOPREASON
/// <summary>
/// All possible OpenInterface Call Stop Reason types
/// </summary>
public enum TOICallStopReason
{
	/// <summary>Call ended by user</summary>
	OICSR_ORIGINATOR		= 0x00,
	/// <summary>Call failed because of lost resource</summary>
	OICSR_RESOURCE_LOST		= 0x01,
	/// <summary>Call failed because of unspecified system error</summary>
	OICSR_SYSTEM			= 0x02,
	/// <summary>Call ended by OpenInterface service</summary>
	OICSR_STOPCOMMAND		= 0x03,
	/// <summary>Call stop reason is unknown</summary>
	OICSR_UNKNOWN			= 0x04
}

// OI CALLTIMING
/// <summary>
/// All possible OpenInterface Call Timing types
/// </summary>
public enum TOICallTiming
{
	/// <summary>Start now</summary>
	OICTM_IMMEDIATE		= 0x00,
	/// <summary>Start in time shifted mode (call ON only)</summary>
	OICTM_TIME_SHIFTED	= 0x01,
	/// <summary>Start in monitored mode (call ON AND call OFF)</summary>
	OICTM_MONITORED		= 0x02,
	/// <summary>Start now and end as planned (the only timing CreateCallEx2/CreateCallEx3 accept)</summary>
	OI_CALL_TIMING_NOW_END_OF_PLANNED	= 0x03
}

// OI CALLOUTPUTHANDLING
/// <summary>
/// All possible OpenInterface Call Output Handling types
/// </summary>
public enum TOICallOutputHandling
{
	/// <summary>Audio output is reserved only for this call</summary>
	OICOH_PARTIAL		= 0x00,
	/// <summary>Audio output is unreserved. Call has to enter on AudioRouting</summary>
	OICOH_NON_PARTIAL	= 0x01,
	/// <summary>Audio is mixed with BGM music for this call</summary>
	OICOH_STACKED		= 0x02,
	/// <summary>Audio output is handled synchronously (the only handling CreateCallEx2/CreateCallEx3 accept)</summary>
	OI_OUTPUT_HANDLING_SYNCHRONOUS	= 0x03
}

// OI CALLSTACKINGMODE
/// <summary>
/// All possible OpenInterface Call Stacking Modes
/// </summary>
public enum TOICallStackingMode
{
	/// <summary>All devices in stack must be finished before call is considered finished</summary>
	OICSM_WAIT_FOR_ALL	= 0x00,
	/// <summary>As soon as one device is ready with the announcement, call is considered finished</summary>
	OICSM_WAIT_FOR_EACH	= 0x01
}

// OI CALLRESETREASON
/// <summary>
/// All possible OpenInterface Call Reset Reason types
/// </summary>
public enum TOICallResetReason
{
	/// <summary>Some resource is lost during call</summary>
	OICRR_RESOURCE_LOST		= 0x00,
	/// <summary>System error is detected during call</summary>
	OICRR_SYSTEM			= 0x01,
	/// <summary>Unknown error is detected during call</summary>
	OICRR_UNKNOWN			= 0x02
}

// OI RESOURCE STATE
/// <summary>
/// All possible OpenInterface Resurce States
/// </summary>
public enum TOIResourceState
{
	/// <summary>Resource is free for new calls</summary>
	OIRS_FREE		= 0x00,
	/// <summary>Resource is currently busy with a call</summary>
	OIRS_INUSE		= 0x01
}

// OI RESOURCE FAULT STATE
/// <summary>
/// All possible OpenInterface Resource Fault States
/// </summary>
public enum TOIResourceFaultState
{
	/// <summary>Resource has no fault</summary>
	OIRS_OK			= 0x00,
	/// <summary>Resource is in fault</summary>
	OIRS_FAULT		= 0x01
}

// OI VIRTUALCONTROLINPUTDEACTIVATION
/// <summary>
/// All possible OpenInterface Deactivation Modes
/// </summary>
public enum TOIVirtualControlInputDeactivation
{
	/// <summary>Deactivating with call stop</summary>
	OIVCI_STOP			= 0x00,
	/// <summary>Deactivating with call abort</summary>
	OIVCI_ABORT			= 0x01
}

// OI VIRTUALCONTROLINPUTSTATE
/// <summary>
/// All possible OpenInterface Virtual Control Input States
/// </summary>
public enum TOIVirtualControlInputState
{
	/// <summary>Virtual control input is inactive</summary>
	OIVCIS_INACTIVE		= 0x00,
	/// <summary>Virtual control input is active</summary>
	OIVCIS_ACTIVE		= 0x01
}
}
