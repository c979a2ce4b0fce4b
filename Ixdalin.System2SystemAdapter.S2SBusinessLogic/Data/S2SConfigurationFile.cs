using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using Ixdalin.System2SystemAdapter.ConfigurationInterface;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
    /// <summary>
    /// Only [DataMember] properties are written, under their property names. Renaming one of them
    /// makes files written before the rename load without that value.
    /// </summary>
    [DataContract]
    public class S2SConfigurationFile
    {
        /// <summary>
        /// Configuration version, applied to the file
        /// </summary>
        [DataMember]
        public int ConfigurationVersion { 
            get 
            { 
                return m_configurationVersion; 
            } 
            set 
            {
                m_configurationVersion = value;
            }
        }
        
        /// <summary>
        /// This initializer only applies to instances built with new. DataContractSerializer skips
        /// constructors and initializers, so a loaded file keeps its stored value, or 0 if the
        /// element is absent.
        /// </summary>
        private int m_configurationVersion = S2SSettings.ConfigurationFileVersion;

        /// <summary>
        /// Major version number of the application the settings were stored by.
        /// </summary>
        private int m_applicationVersionMajor;
        /// <summary>
        /// Minor version number of the application the settings were stored by.
        /// </summary>
        private int m_applicationVersionMinor;
        /// <summary>
        /// Build number of the application the settings were stored by.
        /// </summary>
        private int m_applicationVersionBuild;

        /// <summary>
        /// Defines the last used revision number 
        /// </summary>
        string m_currentRevision;

        /// <summary>
        /// Major version number of the application the settings were stored by.
        /// </summary>
        [DataMember]
        public int ApplicationVersionMajor {
            get { return m_applicationVersionMajor; }
            set { m_applicationVersionMajor = value; }
        }

        /// <summary>
        /// Minor version number of the application the settings were stored by.
        /// </summary>
        [DataMember]
        public int ApplicationVersionMinor
        {
            get { return m_applicationVersionMinor; }
            set { m_applicationVersionMinor = value; }
        }

        /// <summary>
        /// Build number of the application the settings were stored by.
        /// </summary>
        [DataMember]
        public int ApplicationVersionBuild
        {
            get { return m_applicationVersionBuild; }
            set { m_applicationVersionBuild = value; }
        }
        
        /// <summary>
        /// All system configurations.
        /// </summary>
        Dictionary<int, List<SystemProperty>> m_systems = new Dictionary<int, List<SystemProperty>>();
        /// <summary>
        /// All system configurations.
        /// </summary>
        [DataMember]
        public Dictionary<int, List<SystemProperty>> Systems {
            get { return m_systems; }
            set { m_systems = value; }
        }

        /// <summary>
        /// All event configurations.
        /// </summary>
        Dictionary<int, S2SEventConfiguration> m_eventConfiguration = new Dictionary<int, S2SEventConfiguration>();
        /// <summary>
        /// All event configurations.
        /// </summary>
        [DataMember]
        public Dictionary<int, S2SEventConfiguration> Events {
            get { return m_eventConfiguration; }
            set { m_eventConfiguration = value; }
        }

        /// <summary>
        /// All action configurations.
        /// </summary>
        Dictionary<int, List<SystemProperty>> m_actionConfiguration = new Dictionary<int, List<SystemProperty>>();
        /// <summary>
        /// All action configurations.
        /// </summary>
        [DataMember]
        public Dictionary<int, List<SystemProperty>> Actions {
            get { return m_actionConfiguration; }
            set { m_actionConfiguration = value; }
        }

        /// <summary>
        /// The revision used when received via configuration reader.
        /// </summary>
        [DataMember]
        public string Revision
        {
            get { return m_currentRevision; }
            set { m_currentRevision = value; }
        }


        
#region System Properties

        /// <summary>
        /// String identifing the name of the configured system.
        /// </summary>
        public const string SYSTEM_CONFIGURED_NAME_PROPERTY = "ConfiguredSystemName";
        /// <summary>
        /// String identifing the type of the configured system.
        /// </summary>
        public const string SYSTEM_TYPE_NAME_PROPERTY = "SystemType";
        /// <summary>
        /// String identifing the system id of the discovered system. 
        /// </summary>
        public const string SYSTEM_DISCOVERED_ID_PROPERTY = "DiscoveredSystemId";
        /// <summary>
        ///  Indicates whether the connection shall be released after sending an event (false) or kept alive (true).
        /// </summary>
        public const string SYSTEM_CONNECT_PROPERTY = "Connect";
        /// <summary>
        /// String identifing the name of the configured event.
        /// </summary>
        public const string EVENT_CONFIGURED_NAME_PROPERTY = "ConfiguredEventName";
        /// <summary>
        /// String identifing the name of the configured action.
        /// </summary>
        public const string ACTION_CONFIGURED_NAME_PROPERTY = "ConfiguredActionName";
        /// <summary>
        /// String identifing the event id in the action configuration.
        /// </summary>
        public const string ACTION_EVENT_ID_PROPERTY = "EventId";
        /// <summary>
        /// String identifing the system id defined in an action (config).
        /// </summary>
        public const string ACTION_SYSTEM_ID_PROPERTY = "SystemId";
        /// <summary>
        /// String identifing the action type defined in an action (config).
        /// </summary>
        public const string ACTION_ACTION_TYPE_PROPERTY = "ActionType";
#endregion

        public S2SConfigurationFile()
        { 
        }

        public S2SConfigurationFile Clone()
        {
            // Deep copy by serializing to XML and reading it back. Returns null if either step
            // yields nothing or the read fails.
            return DeserializeConfiguration(SerializeConfiguration());
        }

        /// <summary>
        /// Returns null when the file is missing or its content cannot be deserialized. Other I/O
        /// errors, such as a missing directory or denied access, propagate.
        /// </summary>
        public static S2SConfigurationFile Load(string fileName)
        {
            S2SConfigurationFile configuration = null;
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    configuration = DeserializeConfiguration(fs);
                }
            }
            catch (FileNotFoundException)
            {
            }
            return configuration;
        }

        public bool Store(string fileName)
        {
            bool result = false;
            // FileMode.Create truncates an existing file before writing. If serialization throws,
            // the earlier content is gone and the exception reaches the caller.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                result = SerializeConfiguration(fs);
            }
            return result;
        }

        public byte[] SerializeConfiguration()
        {
            byte[] serializedConfiguration = null;
            
            using (var ms = new MemoryStream())
            {
                if (SerializeConfiguration(ms))
                {
                    serializedConfiguration = ms.ToArray();
                    
                    // An empty result is mapped to null, so callers test a single failure value.
                    // DeserializeConfiguration(byte[]) treats null and empty alike.
                    if (serializedConfiguration.Length == 0)
                    {
                        serializedConfiguration = null;
                    }
                }
            }
            return serializedConfiguration;
        }


        /// <summary>
        /// Factory method to create an instance of S2SConfigurationFile from a serialized configuration file.
        /// </summary>
        public static S2SConfigurationFile DeserializeConfiguration(byte[] config)
        {   
            S2SConfigurationFile configuration = null;

            // Null or empty input returns null without attempting to parse.
            if (config != null && config.Length != 0)
            {
                using (var ms = new MemoryStream(config))
                {
                    configuration = DeserializeConfiguration(ms);
                }
            }
            return configuration;
        }

        public bool SerializeConfiguration(Stream s)
        {
            bool result = false;

            DataContractSerializer serializer = new DataContractSerializer(typeof(S2SConfigurationFile));
            // A null encoding makes the writer emit UTF-8. Disposing the writer also closes s, so
            // callers must not write to s afterwards. MemoryStream.ToArray still works on a closed
            // stream.
            using (XmlTextWriter writer = new XmlTextWriter(s, null))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                serializer.WriteObject(writer, this);
                writer.Flush();
                // Any failure in WriteObject propagates as an exception, so this method never
                // returns false.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Factory method to create an instance of S2SConfigurationFile from a serialized configuration file.
        /// </summary>
        static S2SConfigurationFile DeserializeConfiguration(Stream s)
        {
            S2SConfigurationFile configuration = null;

            // create a serializer for the type supported in configuration.
            var serializer = new DataContractSerializer(typeof(S2SConfigurationFile));
            try
            {
                // Deserialize the configuration...
                using (System.Xml.XmlDictionaryReader reader = System.Xml.XmlDictionaryReader.CreateTextReader(s, new System.Xml.XmlDictionaryReaderQuotas()))
                {
                    // The result is built without running constructors, so Systems, Events or
                    // Actions are null when their element is missing from the file.
                    configuration = (S2SConfigurationFile)serializer.ReadObject(reader);
                }
            }
            catch (XmlException)
            {
            }
            catch (SerializationException)
            {
            }
            return configuration;
        }
    }
}
