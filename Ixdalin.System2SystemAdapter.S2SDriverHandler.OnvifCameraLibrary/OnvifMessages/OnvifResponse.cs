using System.Xml;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// A response that only acknowledges its request (e.g. GotoHomePositionResponse, SetRelayOutputStateResponse):
    /// the device answered with the expected, otherwise empty, operation element.
    /// </summary>
    public class OnvifResponse : OnvifSoapMessage
    {
        /// <summary>
        /// Responses carry no credentials, so this base call passes null and such a message never
        /// writes a Security header.
        /// </summary>
        private OnvifResponse(OnvifMessageType messageType, XmlElement body)
            : base(messageType, null, body)
        {
        }

        /// <summary>
        /// Create the response from the raw answer.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="messageType">The response type (e.g. <see cref="OnvifMessage.OnvifMessageType.GotoHomePositionResponse"/>).</param>
        /// <param name="elementName">The local name of the expected element in the body.</param>
        /// <param name="rawstring">The raw answer.</param>
        /// <returns>NULL if the answer does not hold that element.</returns>
        public static OnvifResponse CreateObject(OnvifLogger logger, OnvifMessageType messageType, string elementName, string rawstring)
        {
            OnvifResponse response = null;
            XmlElement element = ReadBodyElement(logger, rawstring);
            // Only the local name is compared, so an element of that name in any namespace is
            // accepted.
            if (element != null && element.LocalName == elementName)
            {
                response = new OnvifResponse(messageType, element);
            }
            else if (element != null)
            {
                // A missing or unreadable body returns null without this warning. Only a wrong
                // element is logged.
                logger?.LogWarning("OnvifResponse [{0}] unexpected element {1}", messageType, element.LocalName);
            }
            return response;
        }
    }
}
