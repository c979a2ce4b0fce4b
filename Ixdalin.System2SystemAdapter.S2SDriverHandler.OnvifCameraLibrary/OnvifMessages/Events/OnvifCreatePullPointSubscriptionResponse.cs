using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Answer to CreatePullPointSubscription: the address of the pull point.
    /// </summary>
    public class OnvifCreatePullPointSubscriptionResponse : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:CreatePullPointSubscriptionResponse.
        /// </summary>
        [XmlRoot("CreatePullPointSubscriptionResponse", Namespace = EventServiceNamespace)]
        [XmlType("OnvifCreatePullPointSubscriptionResponseBody", Namespace = EventServiceNamespace)]
        public class ResponseBody
        {
            /// <summary>
            /// Gets or sets the endpoint reference of the subscription.
            /// </summary>
            public EndpointReference SubscriptionReference { get; set; }
        }

        /// <summary>
        /// wsa:EndpointReferenceType.
        /// </summary>
        [XmlType("EndpointReference", Namespace = WsaNamespace)]
        public class EndpointReference
        {
            /// <summary>
            /// Gets or sets the address.
            /// </summary>
            [XmlElement(Namespace = WsaNamespace)]
            public string Address { get; set; }

            /// <summary>
            /// Gets or sets the reference parameters.
            /// </summary>
            [XmlElement(Namespace = WsaNamespace)]
            public ReferenceParametersType ReferenceParameters { get; set; }
        }

        /// <summary>
        /// wsa:ReferenceParametersType.
        /// </summary>
        [XmlType("ReferenceParameters", Namespace = WsaNamespace)]
        public class ReferenceParametersType
        {
            /// <summary>
            /// Gets or sets the parameters.
            /// </summary>
            [XmlAnyElement]
            public XmlElement[] Parameters { get; set; }
        }

        /// <summary>
        /// An answer of the device carries no credentials.
        /// </summary>
        private OnvifCreatePullPointSubscriptionResponse(ResponseBody body)
            : base(OnvifMessageType.CreatePullPointSubscriptionRequestResponse, null, body)
        {
        }

        /// <summary>
        /// The cast holds because the only constructor passes a ResponseBody.
        /// </summary>
        private ResponseBody Response => (ResponseBody)Body;

        /// <summary>
        /// Gets the address of the pull point.
        /// </summary>
        public string SubscriptionReferenceAddress => Response.SubscriptionReference?.Address?.Trim();

        /// <summary>
        /// Gets the reference parameters of the pull point (raw XML, to send back as header blocks); null when there are none.
        /// </summary>
        public string SubscriptionReferenceId
        {
            get
            {
                string id = null;
                // A missing reference, parameter list or element at any level gives null rather
                // than an exception.
                XmlElement[] parameters = Response.SubscriptionReference?.ReferenceParameters?.Parameters;
                // An empty parameter list counts as none, so the result is null and never an empty
                // string.
                if (parameters != null && parameters.Length > 0)
                {
                    // OuterXml keeps each element whole, with its tags and namespace declarations.
                    // The elements are joined with no separator, so they can be replayed as header
                    // blocks.
                    id = string.Concat(Array.ConvertAll(parameters, parameter => parameter.OuterXml));
                }
                return id;
            }
        }

        /// <summary>
        /// Create the response from the raw answer of the device.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifCreatePullPointSubscriptionResponse CreateObject(OnvifLogger logger, string rawstring)
        {
            // Null is returned when the body cannot be read.
            ResponseBody body = ReadBody<ResponseBody>(logger, rawstring);
            return body == null ? null : new OnvifCreatePullPointSubscriptionResponse(body);
        }
    }
}
