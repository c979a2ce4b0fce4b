using System;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events
{
    /// <summary>
    /// Pull point PullMessages: the notifications the device queued, or those that come within the timeout.
    /// The device may hold the request for the whole timeout, so the HTTP timeout is that timeout plus the message timeout.
    /// </summary>
    public class OnvifPullMessagesRequest : OnvifSoapMessage
    {
        /// <summary>
        /// The operation element tev:PullMessages.
        /// </summary>
        [XmlRoot("PullMessages", Namespace = EventServiceNamespace)]
        [XmlType("OnvifPullMessagesRequestBody", Namespace = EventServiceNamespace)]
        public class RequestBody
        {
            /// <summary>
            /// Gets or sets the longest time the device waits for notifications (xs:duration).
            /// </summary>
            public string Timeout { get; set; }

            /// <summary>
            /// Gets or sets the largest number of notifications in one answer.
            /// </summary>
            public int MessageLimit { get; set; }
        }

        /// <summary>
        /// The largest number of notifications asked in one pull.
        /// </summary>
        private const int DefaultMessageLimit = 100;

        /// <summary>
        /// The constructor is private, so instances come only from CreateObject or SendMessage.
        /// </summary>
        private OnvifPullMessagesRequest(OnvifUserCredentials credentials, RequestBody body)
            : base(OnvifMessageType.PullMessagesRequest, credentials, body)
        {
        }

        /// <summary>
        /// Create the request from its raw SOAP envelope.
        /// </summary>
        /// <returns>NULL if parsing error occurs.</returns>
        public static OnvifPullMessagesRequest CreateObject(OnvifLogger logger, string rawstring)
        {
            // A request parsed from text carries no credentials. Null is returned when the body
            // cannot be read.
            RequestBody body = ReadBody<RequestBody>(logger, rawstring);
            return body == null ? null : new OnvifPullMessagesRequest(null, body);
        }

        /// <summary>
        /// Send tev:PullMessages to the device and read its answer.
        /// </summary>
        /// <returns>NULL if error occurs or timeout is reached.</returns>
        public static OnvifPullMessagesResponse SendMessage(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper, OnvifUserCredentials credentials, Uri url, string subscriptionReferenceId, string pullTimeout, out OnvifCommunicationError errorCode, int timeout = OnvifCamera.MessageTimeOut)
        {
            // A sent pull always asks for at most DefaultMessageLimit notifications. pullTimeout
            // is sent unchanged as an xs:duration.
            var request = new OnvifPullMessagesRequest(credentials, new RequestBody() { Timeout = pullTimeout, MessageLimit = DefaultMessageLimit });
            // The pull point is addressed with WS-Addressing, so the To header carries its URL.
            request.AddressingTo = url;
            // These are the reference parameters from the subscription answer, sent back as header
            // blocks. The value is null when the subscription had none.
            request.ReferenceParameters = subscriptionReferenceId;
            // The pull time is added to the message timeout, so a device holding the request for
            // the whole pull time is not cut off. Unlike the other requests, the error code
            // reaches the caller.
            string response = GetWebResponse(logger, cancellationTokenHelper, url, request, out errorCode, (int)GetRenewalTime(pullTimeout) + timeout);
            // An empty or unreadable answer gives null.
            return OnvifPullMessagesResponse.CreateObject(logger, response);
        }
    }
}
