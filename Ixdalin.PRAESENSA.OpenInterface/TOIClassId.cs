using System;

namespace Ixdalin.PRAESENSA.OpenInterface
{
    /// <summary>
    /// Class ids of the OpenInterface notify messages, as used in their <see cref="ClassIdAttribute"/>.
    /// The values are the matching notify values of <see cref="TOIMessageType"/>.
    /// </summary>
    public enum TOIClassId : uint
    {
        /// <summary>Notification for alarm, receive if subscribed to alarm</summary>
        OIPID_NOTIFY_ALARM                          = TOIMessageType.OIMET_NotifyAlarm,
        /// <summary>Message sent for a change in a call</summary>
        OIPID_NOTIFY_CALL                           = TOIMessageType.OIMET_NotifyCall,
        /// <summary>Notify resource availability</summary>
        OIPID_NOTIFY_RESOURCES                      = TOIMessageType.OIMET_NotifyResources,
        /// <summary>Notify BGM ouput configuration</summary>
        OIPID_NOTIFY_BGM_ROUTING                    = TOIMessageType.OIMET_NotifyBgmRouting,
        /// <summary>Notify DiagEvents, receive if subscribed to event</summary>
        OIPID_NOTIFY_DIAG_EVENT                     = TOIMessageType.OIMET_NotifyDiagEvent,
        /// <summary>Notification for a volume change of a BGM music channel</summary>
        OIPID_NOTIFY_BGM_VOLUME                     = TOIMessageType.OIMET_NotifyBgmVolume,
        /// <summary>Notify resource fault state availability</summary>
        OIPID_NOTIFY_RESOURCE_FAULT_STATE           = TOIMessageType.OIMET_NotifyResourceFaultState,
        /// <summary>Notify unit count (subscription)</summary>
        OIPID_NOTIFY_UNIT_COUNT                     = TOIMessageType.OIMET_NotifyUnitCount,
        /// <summary>Notify virtual control input state (subscription)</summary>
        OIPID_NOTIFY_VIRTUAL_CONTROL_INPUT_STATE    = TOIMessageType.OIMET_NotifyVirtualControlInputState
    }
}
