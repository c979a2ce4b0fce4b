using System.Security.Cryptography;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Onvif MQTT Broker config.
    /// </summary>
    public class OnvifMqttBroker
    { 
        /// <summary>
        /// The MQTT broker address.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// The MQTT broker user name.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The MQTT broker topic prefix.
        /// </summary>
        public string TopicPrefix { get; set; }
        /// <summary>
        /// The MQTT broker status.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// The MQTT QoS.
        /// </summary>
        public byte QoS { get; set; }
    }
}
