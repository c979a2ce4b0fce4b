using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
    /// <summary>
    /// Holder for static adapter settings
    /// </summary>
    public static class S2SSettings
    {
        /// <summary>
        /// The S2S actions sub topic string
        /// </summary>
        public const string MqttActionsSubTopic = "Actions";
        /// <summary>
        /// The S2S clients sub topic string
        /// </summary>
        public const string MqttClientsSubTopic = "Clients";
        /// <summary>
        /// The S2S configured system data sub topic string
        /// </summary>
        public const string MqttConfiguredSubTopic = "Configured";
        /// <summary>
        /// The S2S connection sub topic string
        /// </summary>
        public const string MqttConnectionSubTopic = "Connection";
        /// <summary>
        /// The S2S diagnostics sub topic string
        /// </summary>
        public const string MqttDiagnosticsSubTopic = "Diagnostics";
        /// <summary>
        /// The S2S discovered devices sub topic string
        /// </summary>
        public const string MqttDiscoveredSubTopic = "Discovered";
        /// <summary>
        /// The S2S test connection result sub topic string
        /// </summary>
        public const string MqttTestConnectionSubTopic = "TestConnection";
        /// <summary>
        /// The S2S triggers sub topic string
        /// </summary>
        public const string MqttTriggersSubTopic = "Triggers";

        /// <summary>
        /// S2S type string for Intrusion systems
        /// </summary>
        public const string IntrusionSystemTypeName = "Intrusion";
        /// <summary>
        /// S2S type string for ONVIF Camera systems
        /// </summary>
        public const string OnvifSystemTypeName = "ONVIF Camera";
        /// <summary>
        /// S2S type string for PRAESENSA systems
        /// </summary>
        public const string PraesensaSystemTypeName = "PRAESENSA";
        /// <summary>
        /// S2S type string for Brivavia systems
        /// </summary>
        public const string BrivaviaSystemTypeName = "Brivavia";
        /// <summary>
        /// S2S type string for Generic Mqtt Device systems
        /// </summary>
        public const string GenericMqttSystemTypeName = "Mqtt Device";

        /// <summary>
        /// create 1 instance of type array; returned by S2SSettings.SupportedSystemTypes.
        /// </summary>
        public static readonly IReadOnlyCollection<string> SupportedSystemTypes =
                new ReadOnlyCollection<string>(new List<string>() { IntrusionSystemTypeName, OnvifSystemTypeName, PraesensaSystemTypeName, BrivaviaSystemTypeName, GenericMqttSystemTypeName });

        /// <summary>
        /// NODERED host ip
        /// </summary>
        public static string NodeRedServer { get => "localhost/node-red"; }
        /// <summary>
        /// NODERED communication uses TLS
        /// </summary>
        public static bool NodeRedSecurity { get => true; }

        /// <summary>
        /// MQTT host ip
        /// </summary>
        public static string MqttServer { get => "localhost"; }
        /// <summary>
        /// MQTT host port depending on whether TLS is used
        /// </summary>
        public static int MqttPort { get => MqttUseTls ? 8883 : 1883; }
        /// <summary>
        /// MQTT TLS communication required
        /// </summary>
        public static bool MqttUseTls { get => true; }

        /// <summary>
        /// MQTT root for S2S
        /// </summary>
        public static string MqttRootTopic { get => "S2S"; }
        /// <summary>
        /// MQTT root for S2S with actions (e.g. test connection)
        /// </summary>
        public static string MqttActionsTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttActionsSubTopic); }
        /// <summary>
        /// MQTT root for all S2S clients data
        /// </summary>
        public static string MqttClientsTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttClientsSubTopic); }
        /// <summary>
        /// MQTT root for all S2S configured system data
        /// </summary>        
        public static string MqttConfiguredTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttConfiguredSubTopic); }
        /// <summary>
        /// MQTT root for all S2S connection results
        /// </summary>
        public static string MqttConnectionTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttConnectionSubTopic); }
        /// <summary>
        /// MQTT root for all S2S diagnostics
        /// </summary>
        public static string MqttDiagnosticsTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttDiagnosticsSubTopic); }
        /// <summary>
        /// MQTT root for all S2S discovered devices
        /// </summary>
        public static string MqttDiscoveredTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttDiscoveredSubTopic); }
        /// <summary>
        /// MQTT root for all S2S test connection results
        /// </summary>
        public static string MqttTestConnectionTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttTestConnectionSubTopic); }
        /// <summary>
        /// MQTT root for all S2S trigger data
        /// </summary>
        public static string MqttTriggersTopic { get => string.Format(CultureInfo.InvariantCulture, "{0}/{1}", MqttRootTopic, MqttTriggersSubTopic); }

        /// <summary>
        /// Filename of the system data configuration
        /// </summary>
        public static string SystemDataFileName { get => "s2ssystemsdata.xml"; }

        /// <summary>
        /// Filename of the adapter configuration (e.g. enabled, enableonstart)
        /// </summary>
        public static string ConfigurationFileName { get => "s2ssettings.xml"; }

        /// <summary>
        /// Configuration filed version that must be adapted if a new version has been introduced.
        /// </summary>
        public static int ConfigurationFileVersion { get => 3; }
    }
}
