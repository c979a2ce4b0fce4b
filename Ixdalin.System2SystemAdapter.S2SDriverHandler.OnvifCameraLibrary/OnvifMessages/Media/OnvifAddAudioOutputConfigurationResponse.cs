using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media
{
    /// <summary>
    /// Answer to AddAudioOutputConfiguration.
    /// </summary>
    public class OnvifAddAudioOutputConfigurationResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element trt:AddAudioOutputConfigurationResponse.
        /// </summary>
        [XmlRoot("AddAudioOutputConfigurationResponse", Namespace = MediaServiceNamespace)]
        [XmlType("OnvifAddAudioOutputConfigurationResponseBody", Namespace = MediaServiceNamespace)]
        public class ResponseBody
        {

        }

        /// <summary>
        /// ResponseBody maps no fields, so an instance carries nothing beyond the fact that the
        /// answer parsed.
        /// </summary>
        private OnvifAddAudioOutputConfigurationResponse(ResponseBody body)
            : base(OnvifMessageType.AddAudioOutputConfigurationResponse, null, body)
        {
        }

        private ResponseBody Response => (ResponseBody)Body;



        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifAddAudioOutputConfigurationResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            // Returns null on a parse failure. OnvifAddAudioOutputConfiguration.SendMessage passes
            // this value on unchanged.
            return body == null ? null : new OnvifAddAudioOutputConfigurationResponse(body);
        }
    }
}
