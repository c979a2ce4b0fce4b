using System;

namespace Ixdalin.System2SystemAdapter.ConfigurationInterface.ServerSentEvents
{
    /// <summary>
    /// No member has an explicit value, so each one takes its position in the list: SystemTypeAdded
    /// is 0, SystemDefinitionAdded is 3, EventTypeAdded is 11, EventDefinitionAdded is 14,
    /// ActionTypeAdded is 19, ActionDefinitionAdded is 22, ActivityLogEntryAdded is 27,
    /// ConfigurationFileChanged is 28 and LicensesChanged is 29, giving thirty members in all.
    /// Inserting, removing or reordering a member shifts every later number, so a value stored or
    /// sent as a number would then be read as a different event. Add new members at the end to keep
    /// the existing numbers. If values travel by name instead, renaming a member breaks matching in
    /// the same way. Casting an integer outside 0 to 29 to this type throws no exception; it yields
    /// an undefined value that no switch case matches, so check received numbers with
    /// Enum.IsDefined. The regions only group members in source and do not affect their values. The
    /// enum is internal and is visible only within its own assembly.
    /// </summary>
    internal enum ServerEventType
    {
        #region System Type Events
        /// <summary>
        /// A new system type has been added to the firewall.
        /// </summary>
        SystemTypeAdded,

        /// <summary>
        /// A system type has been changed since the last call of <see cref="IServerCommunication.GetSystemTypes()"/>.
        /// </summary>
        SystemTypeChanged,

        /// <summary> 
        /// A system type has been deleted since the last call of <see cref="IServerCommunication.GetSystemTypes()"/>.
        /// </summary>
        SystemTypeDeleted,
        #endregion //System Type Events
        #region System Instance Events
        /// <summary>
        /// A new system instance has been added by another instance of the ConfigurationGUI
        /// </summary>
        SystemDefinitionAdded,

        /// <summary>
        /// An existing system instance has been changed by another instance of the ConfigurationGUi.
        /// </summary>
        SystemDefinitionChanged,

        /// <summary>
        /// An existing system instance has been deleted by another instance of the ConfigurationGUI.
        /// </summary>
        SystemDefinitionDeleted,

        /// <summary>
        /// An existing system instance has been locked by another instance of the ConfigurationGUI.
        /// </summary>
        SystemDefinitionLocked,

        /// <summary>
        /// The lock on an existing system instance has been reset by another instance of the ConfigurationGUI.
        /// </summary>
        SystemDefinitionUnlocked,

        /// <summary>
        /// Triggered when a connection has been established.
        /// </summary>
        SystemDefinitionConnected,

        /// <summary>
        /// Triggered when a connection has been closed.
        /// </summary>
        SystemDefinitionDisconnected,

        /// <summary>
        /// Triggered when a connection experienced an error.
        /// </summary>
        SystemDefinitionConnectionFailed,
        #endregion //System Instance Events
        #region Event Type Events
        /// <summary>
        /// A new event type has been added to the firewall.
        /// </summary>
        EventTypeAdded,

        /// <summary>
        /// An event type has been changed since the last call of <see cref="IServerCommunication.GetEventTypes(int)"/>.
        /// </summary>
        EventTypeChanged,

        /// <summary>
        /// An event type has been deleted since the last call of <see cref="IServerCommunication.GetEventTypes(int)"/>.
        /// </summary>
        EventTypeDeleted,
        #endregion //Event Type Events
        #region Event Instance Events
        /// <summary>
        /// A new event definition has been added by another instance of the ConfigurationGUI
        /// </summary>
        EventDefinitionAdded,

        /// <summary>
        /// An event definition has been modified by another instance of the ConfigurationGUI
        /// </summary>
        EventDefinitionChanged,

        /// <summary>
        /// An event definition has been deleted by another instance of the ConfigurationGUI
        /// </summary>
        EventDefinitionDeleted,

        /// <summary>
        /// An event definition has been locked by another instance of the ConfigurationGUI
        /// </summary>
        EventDefinitionLocked,

        /// <summary>
        /// The lock of an event definition has been removed by another instance of the ConfigurationGUI
        /// </summary>
        EventDefinitionUnlocked,
        #endregion //Event Instance Events
        #region Action Type Events
        /// <summary>
        /// A new action type has been added to the firewall.
        /// </summary>
        ActionTypeAdded,

        /// <summary>
        /// An action type has been changed since the last call of <see cref="IServerCommunication.GetActionTypes(int)"/>.
        /// </summary>
        ActionTypeChanged,

        /// <summary>
        /// An action type has been deleted since the last call of <see cref="IServerCommunication.GetActionTypes(int)"/>.
        /// </summary>
        ActionTypeDeleted,
        #endregion //Action Type Events
        #region Action Instance Events
        /// <summary>
        /// A new action definition has been added by another instance of the ConfigurationGUI
        /// </summary>
        ActionDefinitionAdded,

        /// <summary>
        /// An action definition has been modified by another instance of the ConfigurationGUI
        /// </summary>
        ActionDefinitionChanged,

        /// <summary>
        /// An action definition has been deleted by another instance of the ConfigurationGUI
        /// </summary>
        ActionDefinitionDeleted,

        /// <summary>
        /// An action definition has been locked by another instance of the ConfigurationGUI
        /// </summary>
        ActionDefinitionLocked,

        /// <summary>
        /// The lock of an action definition has been removed by another instance of the ConfigurationGUI
        /// </summary>
        ActionDefinitionUnlocked,
        #endregion //Action Instance Events
        #region Log Events
        /// <summary>
        /// A new log entry has been added.
        /// </summary>
        ActivityLogEntryAdded,
        #endregion //Log Events
        #region Configuration Events
        /// <summary>
        /// The configuration file has been changed.
        /// </summary>
        ConfigurationFileChanged,
#endregion //Configuration Events
#region  Licensing Events
        /// <summary>
        /// A set of licenses has changed.
        /// </summary>
        LicensesChanged
        #endregion //Licensing Events
    }
}
