/*
 * Gives each system, event type, event definition and licence event a name of its own while
 * keeping the number of the matching ServerEventType member, so a value can be cast between the
 * two enums without a lookup table.
 */
namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Types of the system, event type, event definition and licence events; the numbers are those of ServerEventType, since both go out on the same stream.
    /// </summary>
    internal enum ServerSentEventType
    {
        /// <summary>
        /// Each member is named in the present tense but copies the number of a past-tense
        /// ServerEventType member; for example, SystemTypeAdd has the same number as
        /// ServerEventType.SystemTypeAdded.
        /// </summary>
        SystemTypeAdd = (int)ServerEventType.SystemTypeAdded,
        SystemTypeChange = (int)ServerEventType.SystemTypeChanged,
        SystemTypeDelete = (int)ServerEventType.SystemTypeDeleted,
        SystemDefinitionAdd = (int)ServerEventType.SystemDefinitionAdded,
        SystemDefinitionChange = (int)ServerEventType.SystemDefinitionChanged,
        SystemDefinitionDelete = (int)ServerEventType.SystemDefinitionDeleted,
        SystemDefinitionLock = (int)ServerEventType.SystemDefinitionLocked,
        SystemDefinitionUnlock = (int)ServerEventType.SystemDefinitionUnlocked,
        /// <summary>
        /// Connect, disconnect and connection failure are three distinct values, each tied to its
        /// own ServerEventType member.
        /// </summary>
        SystemDefinitionConnect = (int)ServerEventType.SystemDefinitionConnected,
        SystemDefinitionDisconnect = (int)ServerEventType.SystemDefinitionDisconnected,
        SystemDefinitionConnectionFailed = (int)ServerEventType.SystemDefinitionConnectionFailed,
        EventTypeAdd = (int)ServerEventType.EventTypeAdded,
        EventTypeChange = (int)ServerEventType.EventTypeChanged,
        EventTypeDelete = (int)ServerEventType.EventTypeDeleted,
        EventDefinitionAdd = (int)ServerEventType.EventDefinitionAdded,
        EventDefinitionChange = (int)ServerEventType.EventDefinitionChanged,
        EventDefinitionDelete = (int)ServerEventType.EventDefinitionDeleted,
        EventDefinitionLock = (int)ServerEventType.EventDefinitionLocked,
        EventDefinitionUnlock = (int)ServerEventType.EventDefinitionUnlocked,
        LicensesChange = (int)ServerEventType.LicensesChanged,
    }
}
