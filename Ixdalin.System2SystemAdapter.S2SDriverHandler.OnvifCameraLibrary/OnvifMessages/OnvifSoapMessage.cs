/*
 * Turns a message's operation object into SOAP 1.2 text and reads such text back. GetString
 * serializes the body object into an XmlElement with ToElement, places it as the only child of the
 * envelope body, and adds header blocks only when credentials or an addressing target are set. On
 * the way in, ReadBodyElement parses the raw text as an Envelope and takes the first body element,
 * and ReadBody<T> deserializes that element into the XmlRoot type T. Derived requests keep their
 * credentials, while responses pass null and are built only when ReadBody or ReadBodyElement
 * returns an element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Base of the ONVIF requests and responses: a SOAP 1.2 envelope with one operation element in its body and,
    /// for requests, the WS-Security UsernameToken (digest) in its header.
    /// </summary>
    public abstract class OnvifSoapMessage : OnvifMessage
    {
        public const string SchemaNamespace = "http://www.onvif.org/ver10/schema";
        public const string AnalyticsServiceNamespace = "http://www.onvif.org/ver20/analytics/wsdl";
        public const string WsntNamespace = "http://docs.oasis-open.org/wsn/b-2";
        public const string WsaNamespace = "http://www.w3.org/2005/08/addressing";
        public const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        /// <summary>
        /// Set as the Type attribute of wsse:Password, so the receiver reads the password value as
        /// a digest rather than as plain text.
        /// </summary>
        public const string PasswordDigestType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
        /// <summary>
        /// Set as the EncodingType attribute of wsse:Nonce, marking the nonce text as Base64.
        /// </summary>
        public const string Base64EncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

        #region SOAP Envelope

#pragma warning disable
        [XmlRoot("Envelope", Namespace = SoapEnvelopeNameSpace)]
        [XmlType("OnvifEnvelope", Namespace = SoapEnvelopeNameSpace)]
        public class Envelope
        {
            [XmlElement(Namespace = SoapEnvelopeNameSpace)]
            public EnvelopeHeader Header { get; set; }

            [XmlElement(Namespace = SoapEnvelopeNameSpace)]
            public EnvelopeBody Body { get; set; }
        }

        [XmlType("OnvifEnvelopeHeader", Namespace = SoapEnvelopeNameSpace)]
        public class EnvelopeHeader
        {
            [XmlElement(Namespace = WsseNamespace)]
            public SecurityHeader Security { get; set; }

            [XmlElement(Namespace = WsaNamespace)]
            public string Action { get; set; }

            [XmlElement(Namespace = WsaNamespace)]
            public string To { get; set; }

            /// <summary>
            /// Each element in this array is written straight into the header as its own block,
            /// with no wrapper element; GetString fills it from the ReferenceParameters string.
            /// </summary>
            [XmlAnyElement]
            public XmlElement[] ReferenceParameters { get; set; }
        }

        [XmlType("OnvifSecurityHeader", Namespace = WsseNamespace)]
        public class SecurityHeader
        {
            [XmlElement(Namespace = WsseNamespace)]
            public UsernameTokenHeader UsernameToken { get; set; }
        }

        [XmlType("OnvifUsernameToken", Namespace = WsseNamespace)]
        public class UsernameTokenHeader
        {
            [XmlElement(Namespace = WsseNamespace)]
            public string Username { get; set; }

            [XmlElement(Namespace = WsseNamespace)]
            public EncodedValue Password { get; set; }

            [XmlElement(Namespace = WsseNamespace)]
            public EncodedValue Nonce { get; set; }

            [XmlElement(Namespace = WsuNamespace)]
            public string Created { get; set; }
        }

        [XmlType("OnvifEncodedValue", Namespace = WsseNamespace)]
        public class EncodedValue
        {
            [XmlAttribute]
            public string Type { get; set; }

            [XmlAttribute]
            public string EncodingType { get; set; }

            [XmlText]
            public string Value { get; set; }
        }

        [XmlType("OnvifEnvelopeBody", Namespace = SoapEnvelopeNameSpace)]
        public class EnvelopeBody
        {
            /// <summary>
            /// When reading, every child element of the SOAP body lands here; when writing,
            /// GetString puts exactly one element in it.
            /// </summary>
            [XmlAnyElement]
            public XmlElement[] Content { get; set; }
        }
#pragma warning restore

        #endregion SOAP Envelope

        /// <summary>
        /// Null for responses and for requests built by CreateObject, in which case GetString
        /// writes no Security header.
        /// </summary>
        private readonly OnvifUserCredentials m_credentials;
        private readonly object m_body;

        /// <summary>
        /// Initializes a message of the given type with its operation element.
        /// </summary>
        /// <param name="messageType">The message type.</param>
        /// <param name="credentials">The WS-UsernameToken to send; null sends none.</param>
        /// <param name="body">The operation element (an object whose type carries its XmlRoot).</param>
        protected OnvifSoapMessage(OnvifMessageType messageType, OnvifUserCredentials credentials, object body)
            : base(messageType)
        {
            m_credentials = credentials;
            // A body is required because GetString serializes it and the derived Response
            // properties cast it without a null check.
            m_body = body ?? throw new ArgumentNullException(nameof(body));
        }

        /// <summary>
        /// The operation element of the body.
        /// </summary>
        protected object Body => m_body;

        /// <summary>
        /// The WS-Addressing destination, sent as wsa:To together with wsa:Action; null sends neither.
        /// </summary>
        protected Uri AddressingTo { get; set; }

        /// <summary>
        /// WS-Addressing reference parameters (raw XML) that the endpoint gave and that go back as header blocks.
        /// </summary>
        protected string ReferenceParameters { get; set; }

        /// <inheritdoc/>
        public override string GetString()
        {
            var envelope = new Envelope()
            {
                Body = new EnvelopeBody() { Content = new[] { ToElement(m_body) } }
            };

            // The header is created only when a header block will be written, so a message with
            // neither credentials nor an addressing target is serialized without a Header element.
            if (m_credentials != null || AddressingTo != null)
            {
                envelope.Header = new EnvelopeHeader();
            }

            // The header exists here because the condition above also covers m_credentials !=
            // null.
            if (m_credentials != null)
            {
                envelope.Header.Security = new SecurityHeader()
                {
                    UsernameToken = new UsernameTokenHeader()
                    {
                        Username = m_credentials.UserName,
                        Password = new EncodedValue() { Type = PasswordDigestType, Value = m_credentials.Password },
                        Nonce = new EncodedValue() { EncodingType = Base64EncodingType, Value = m_credentials.Nonce },
                        Created = m_credentials.Created
                    }
                };
            }

            if (AddressingTo != null)
            {
                // The wsa:Action value is looked up from the message type of this instance.
                envelope.Header.Action = MessageTypeToSoap[MessageType];
                envelope.Header.To = AddressingTo.ToString();
                if (!string.IsNullOrWhiteSpace(ReferenceParameters))
                {
                    var doc = new XmlDocument();
                    // Wrapping the fragment in one root lets text with several sibling elements,
                    // such as "<a/><b/>", load as one document; malformed text throws XmlException
                    // out of GetString.
                    doc.LoadXml("<r>" + ReferenceParameters + "</r>");
                    var parameters = new System.Collections.Generic.List<XmlElement>();
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        // Only element nodes become header blocks, so comment or text nodes in the
                        // fragment are dropped; for "<a/><!--x--><b/>" the array holds a and b.
                        if (node is XmlElement element)
                        {
                            parameters.Add(element);
                        }
                    }
                    envelope.Header.ReferenceParameters = parameters.ToArray();
                }
            }

            // the envelope travels as UTF-8 (see the HTTP content type), not as the UTF-16 of the string writer
            return CreateString(typeof(Envelope), envelope)?.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"", StringComparison.Ordinal);
        }

        /// <summary>
        /// Read the operation element of the body of a SOAP envelope.
        /// </summary>
        /// <returns>The operation element; NULL if the envelope or the element cannot be read or is of another type.</returns>
        protected static T ReadBody<T>(OnvifLogger logger, string rawstring) where T : class
        {
            XmlElement element = ReadBodyElement(logger, rawstring);
            T body = null;
            if (element != null)
            {
                try
                {
                    // A serializer for T is built on each call, and T's XmlRoot fixes which
                    // element name and namespace it accepts.
                    var serializer = new XmlSerializer(typeof(T));
                    using (var reader = new XmlNodeReader(element))
                    {
                        // CanDeserialize is false when the element is not T's root, for example a
                        // SOAP Fault or the answer to a different operation, and the method then
                        // returns null after a debug log.
                        if (serializer.CanDeserialize(reader))
                        {
                            body = serializer.Deserialize(reader) as T;
                        }
                        else
                        {
                            logger?.LogDebug("OnvifSoapMessage.ReadBody unexpected element {{{0}}}{1} for {2}", element.NamespaceURI, element.LocalName, typeof(T).FullName);
                        }
                    }
                }
                catch (InvalidOperationException ioe)
                {
                    // Content that matches the root but fails to deserialize is logged as a
                    // warning and yields null rather than an exception.
                    logger?.LogWarning("OnvifSoapMessage.ReadBody InvalidOperationException: {0}", ioe);
                }
            }
            return body;
        }

        /// <summary>
        /// The first element in the body of a SOAP envelope.
        /// </summary>
        /// <returns>NULL if there is none or the text is no SOAP envelope.</returns>
        protected static XmlElement ReadBodyElement(OnvifLogger logger, string rawstring)
        {
            XmlElement element = null;
            // A null logger or null or empty text returns null without parsing; so does text that
            // is not an envelope, or a body with no element.
            if (logger != null && !string.IsNullOrEmpty(rawstring) &&
                CreateObject(logger, typeof(Envelope), rawstring) is Envelope envelope &&
                envelope.Body?.Content != null && envelope.Body.Content.Length > 0)
            {
                // Only the first body element is used, so any further elements are ignored; a
                // Fault element is returned like any other, and the callers' name or type checks
                // reject it.
                element = envelope.Body.Content[0];
            }
            return element;
        }

        private static XmlElement ToElement(object body)
        {
            // Registering these prefixes makes the serializer write tt:, tds: and the others
            // instead of generated prefixes, and keeps it from adding its default xsi and xsd
            // declarations.
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("tt", SchemaNamespace);
            namespaces.Add("tds", DeviceServiceNamespace);
            namespaces.Add("tmd", IOServiceNamespace);
            namespaces.Add("tev", EventServiceNamespace);
            namespaces.Add("wsnt", WsntNamespace);
            namespaces.Add("trt", MediaServiceNamespace);
            namespaces.Add("tr2", Media2ServiceNamespace);
            namespaces.Add("tan", AnalyticsServiceNamespace);
            namespaces.Add("tptz", PtzServiceNamespace);

            var doc = new XmlDocument();
            // The writer appends its nodes to the document only when it is closed, so
            // DocumentElement must be read after the using block ends.
            using (XmlWriter writer = doc.CreateNavigator().AppendChild())
            {
                new XmlSerializer(body.GetType()).Serialize(writer, body, namespaces);
            }
            return doc.DocumentElement;
        }
    }
}
