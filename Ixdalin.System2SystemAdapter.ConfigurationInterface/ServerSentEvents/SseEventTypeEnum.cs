namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// Types of the action, activity log and configuration file events; the numbers are those of ServerEventType, since both go out on the same stream.
    /// </summary>
    internal enum SseEventTypeEnum
    {
        /// <summary>
        /// Each member takes its number from ServerEventType. Changing a number there changes it
        /// here too, so both enums stay equal for clients that read the raw number from the shared
        /// stream.
        /// </summary>
        SseActionTypeAdded = (int)ServerEventType.ActionTypeAdded,
        SseActionTypeChanged = (int)ServerEventType.ActionTypeChanged,
        SseActionTypeDeleted = (int)ServerEventType.ActionTypeDeleted,
        SseActionDefinitionAdded = (int)ServerEventType.ActionDefinitionAdded,
        SseActionDefinitionChanged = (int)ServerEventType.ActionDefinitionChanged,
        SseActionDefinitionDeleted = (int)ServerEventType.ActionDefinitionDeleted,
        SseActionDefinitionLocked = (int)ServerEventType.ActionDefinitionLocked,
        SseActionDefinitionUnlocked = (int)ServerEventType.ActionDefinitionUnlocked,
        SseActivityLogEntryAdded = (int)ServerEventType.ActivityLogEntryAdded,
        SseConfigurationFileChanged = (int)ServerEventType.ConfigurationFileChanged,
    }
}
