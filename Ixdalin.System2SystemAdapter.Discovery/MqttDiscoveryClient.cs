/*
 * Publishes and clears device entries on MQTT discovery topics. Each publish is queued through
 * MethodsDispatcher to ExePublish, with the topic, a serialized payload or an empty string, and
 * true. Incoming messages that arrive under the root topic's Discovered branch before StartupReady
 * is set are answered with an empty payload for the same class and id.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using System.Globalization;

namespace Ixdalin.System2SystemAdapter.Discovery
{

    public class MqttDiscoveryClient : MqttClient
    {
        #region Constructors

        public MqttDiscoveryClient()
            : base("Ixdalin.S2SAdapter.Discovery")
        {
        }
        #endregion

        #region Publish functions

        /// <summary>
        /// The topic is the discovered topic, then systemType, then uniqueId. A null
        /// valueToSerialize sends an empty string instead of serialized JSON; the lost-device
        /// handlers and ExeHandlePublishArrived both publish this way.
        /// </summary>
        public void PublishDeviceDiscovered(string systemType, string uniqueId, object? valueToSerialize)
        {
            MethodsDispatcher.ExecuteMethod(ExePublish, new object[]
                {  String.Format(CultureInfo.InvariantCulture,
                                "{0}/{1}/{2}",
                                S2SSettings.MqttDiscoveredTopic,
                                systemType,
                                uniqueId),
                    (valueToSerialize != null) ? SerializeObject(valueToSerialize) : string.Empty, 
                    true});
        }
        #endregion

        #region Virtual Methode Overrides

        protected override void ExeHandlePublishArrived(object[] parms)
        {
            if (parms == null)
            {
                throw new ArgumentNullException(nameof(parms));
            }

            // The first parameter is expected to be the topic split into a string[] of segments,
            // and the second the payload string. Any other count throws.
            if (2 != parms.Length)
            {
                throw new ArgumentException("parms length must be 2", nameof(parms));
            }

            string? className;

            string? stringData = parms[1] as string;
            string[]? topicStructure = parms[0] as string[];
            if (topicStructure != null && topicStructure.Length > 1 && (topicStructure[0] == S2SSettings.MqttRootTopic &&
                                    !string.IsNullOrEmpty(topicStructure[1]) &&
                                    topicStructure[1] == "Discovered"))
            {
                // This applies only before StartupReady, to exactly four segments, with a
                // non-empty payload. For example, root/Discovered/PRAESENSA/abc with data
                // republishes an empty payload for PRAESENSA/abc.
                if (!base.StartupReady && topicStructure.Length == 4 && !string.IsNullOrEmpty(stringData))
                {
                    className = topicStructure[2];
                    string? parameters = topicStructure[3];

                    if (!string.IsNullOrEmpty(className) &&
                        !string.IsNullOrEmpty(parameters))
                    {
                        PublishDeviceDiscovered(className, parameters, null);
                        Logger.LogDebug("Deleting old disco event {0}/{1}", className, parameters);
                    }
                }
            }
        }
        #endregion
    }
}
