/*
 * Declares the contract for one type of external system. An implementation is initialized with a
 * logger, a discovery source and a key wrapper, then reports systems discovered, lost, connected
 * and disconnected, and event changes and single-shot firings, through its events. Named systems
 * are connected, tested and disconnected with collections of SystemProperty, and a connected
 * system's actions and triggers are read as TypeDescription collections. Actions are started with
 * properties and stopped by system, type and name. The constants give property and event names
 * that implementations and consumers use in common.
 */
using System;
using System.Collections.Generic;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

namespace Ixdalin.System2SystemAdapter.S2SInterfaces
{
    public interface ISystemDevice : IDisposable
    {
        /// <summary>
        /// Shared property and event names; changing a value changes the name used wherever the
        /// constant is referenced.
        /// </summary>
        const string SYSTEM_CONNECT_PROPERTY_NAME = "Connect";
        const string SYSTEM_DISCOVERED_SYSTEM_ID_PROPERTY_NAME = "DiscoveredSystemId";
        const string SYSTEM_IS_DISCOVERED_PROPERTY_NAME = "StillDiscovered";
        const string SYSTEM_IS_CONNECTED_PROPERTY_NAME = "Connected";
        const string ACTION_ENABLE_PROPERTY_NAME = "EnableAction";
        const string ACTION_IS_STOPPABLE_PROPERTY_NAME = "ActionIsStoppable";
        const string EVENT_CONNECTION_NAME = "Connection";
        const string EVENT_SYSTEM_ID_PROPERTY_NAME = "SystemId";
        const string EVENT_EVENT_TYPE_PROPERTY_NAME = "EventType";
        const string EVENT_EVENT_NAME_PROPERTY_NAME = "EventName";
        const string EVENT_EVENT_VALUE_PROPERTY_NAME = "EventValue";
        const string EVENT_RELATIONAL_OPERATOR_PROPERTY_NAME = "RelationalOperator";
        const string EVENT_VALUE_BOOLEAN_VALUE_LIST_NAME = "BooleanList";
        /// <summary>
        /// Holds bool.ToString results, "True" then "False", so boolean event values can be offered
        /// and matched as text; the list is built once, when the interface is first used.
        /// </summary>
        static readonly IList<string> EVENT_VALUE_BOOLEAN_VALUES_LIST = new List<string> { true.ToString(), false.ToString() };
        event EventHandler<SystemDiscoveredEventArgs> OnSystemDiscovered;
        event EventHandler<SystemDiscoveredEventArgs> OnSystemLost;
        event EventHandler<SystemConnectedEventArgs> OnSystemConnected;
        event EventHandler<SystemDisconnectedEventArgs> OnSystemDisconnected;
        event EventHandler<EventChangedEventArgs> OnSystemEventChanged;

        event EventHandler<EventChangedEventArgs> OnSystemSingleShotFired;

        void Initialize(ILogging logger, ISystemDiscovery systemDiscovery, IKeyWrapper keyWrapper);
        void Shutdown();

        string SystemType { get; }
        IReadOnlyCollection<string> SystemsDiscovered { get; }
        TypeDescription ConnectionProperties { get; }
        void Connect(string name, ICollection<SystemProperty> connectionProperties);
        bool TestConnection(string name, ICollection<SystemProperty> connectionProperties);
        void Disconnect(string name);

        IReadOnlyCollection<TypeDescription> GetActions(string systemName);
        IReadOnlyCollection<TypeDescription> GetTriggers(string systemName);
        /// <summary>
        /// StartAction carries a property collection, while StopAction identifies the running
        /// action only by system name, action type and action name.
        /// </summary>
        void StartAction(string systemName, string actionType, string actionName, ICollection<SystemProperty> properties);
        void StopAction(string systemName, string actionType, string actionName);
    }
}
