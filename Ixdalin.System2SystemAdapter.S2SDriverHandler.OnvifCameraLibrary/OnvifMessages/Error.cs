/*
 * Maps a SOAP 1.2 fault envelope onto nested XmlSerializer classes and exposes its code, subcode,
 * reason and detail as typed values. CreateObject first has the base class deserialize the raw
 * text into an Envelope. It then parses the same text again as plain XML only to learn which
 * prefixes the root element binds to the envelope and error namespaces, and the private
 * constructor stores those prefixes. FaultCode and FaultSubCode strip the matching prefix and
 * parse the rest into enums, falling back to Unknown. The public constructor builds an envelope
 * from strings, and GetString serializes whichever envelope the object holds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.XPath;
using System.Text;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
    /// <summary>
    /// Both constructors pass the SoapError message type to the base, and m_envelope is assigned
    /// only in the constructors, so the envelope a SoapError reads from never changes afterwards.
    /// </summary>
    public class SoapError : OnvifMessage
    {
        #region SOAP Envelope

#pragma warning disable
        /// <summary>
        /// Root of the XML mapping: the SOAP 1.2 envelope namespace sits on this root and on every
        /// nested type, so XmlSerializer reads and writes Envelope/Body/Fault with element names
        /// taken from the property names.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.w3.org/2003/05/soap-envelope", IsNullable = false)]
        public class Envelope
        {

            private EnvelopeBody bodyField;

            public EnvelopeBody Body
            {
                get
                {
                    return this.bodyField;
                }
                set
                {
                    this.bodyField = value;
                }
            }
        }

        /// <summary>
        /// Body maps only a Fault child; any other body content is not bound to a property when
        /// deserialized.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBody
        {

            private EnvelopeBodyFault faultField;

            public EnvelopeBodyFault Fault
            {
                get
                {
                    return this.faultField;
                }
                set
                {
                    this.faultField = value;
                }
            }
        }

        /// <summary>
        /// Holds the fault's children; Node, Role and Detail are left null by the public
        /// constructor, and null reference members are omitted from the serialized XML.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFault
        {

            private EnvelopeBodyFaultCode codeField;

            private EnvelopeBodyFaultReason reasonField;

            private string nodeField;

            private string roleField;

            private EnvelopeBodyFaultDetail detailField;

            public EnvelopeBodyFaultCode Code
            {
                get
                {
                    return this.codeField;
                }
                set
                {
                    this.codeField = value;
                }
            }

            public EnvelopeBodyFaultReason Reason
            {
                get
                {
                    return this.reasonField;
                }
                set
                {
                    this.reasonField = value;
                }
            }

            public string Node
            {
                get
                {
                    return this.nodeField;
                }
                set
                {
                    this.nodeField = value;
                }
            }

            public string Role
            {
                get
                {
                    return this.roleField;
                }
                set
                {
                    this.roleField = value;
                }
            }

            public EnvelopeBodyFaultDetail Detail
            {
                get
                {
                    return this.detailField;
                }
                set
                {
                    this.detailField = value;
                }
            }
        }

        /// <summary>
        /// Value carries the top-level code text, possibly with a namespace prefix such as
        /// 'env:Sender'; Subcode nests one level, and its own Subcode a second, which is the
        /// deepest level this mapping reads.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultCode
        {

            private string valueField;

            private EnvelopeBodyFaultCodeSubcode subcodeField;

            public string Value
            {
                get
                {
                    return this.valueField;
                }
                set
                {
                    this.valueField = value;
                }
            }

            public EnvelopeBodyFaultCodeSubcode Subcode
            {
                get
                {
                    return this.subcodeField;
                }
                set
                {
                    this.subcodeField = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultCodeSubcode
        {

            private string valueField;

            private EnvelopeBodyFaultCodeSubcodeSubcode subcodeField;

            public string Value
            {
                get
                {
                    return this.valueField;
                }
                set
                {
                    this.valueField = value;
                }
            }

            public EnvelopeBodyFaultCodeSubcodeSubcode Subcode
            {
                get
                {
                    return this.subcodeField;
                }
                set
                {
                    this.subcodeField = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultCodeSubcodeSubcode
        {

            private string valueField;

            public string Value
            {
                get
                {
                    return this.valueField;
                }
                set
                {
                    this.valueField = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultReason
        {

            private EnvelopeBodyFaultReasonText textField;

            public EnvelopeBodyFaultReasonText Text
            {
                get
                {
                    return this.textField;
                }
                set
                {
                    this.textField = value;
                }
            }
        }

        /// <summary>
        /// lang maps to the xml:lang attribute through the XML namespace, and Value maps to the
        /// element's text content rather than to a child element.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultReasonText
        {

            private string langField;

            private string valueField;

            [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/XML/1998/namespace")]
            public string lang
            {
                get
                {
                    return this.langField;
                }
                set
                {
                    this.langField = value;
                }
            }

            [System.Xml.Serialization.XmlTextAttribute()]
            public string Value
            {
                get
                {
                    return this.valueField;
                }
                set
                {
                    this.valueField = value;
                }
            }
        }

        /// <summary>
        /// Detail is read only as a child element named Text holding a string; other detail content
        /// has no property to land in.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.w3.org/2003/05/soap-envelope")]
        public class EnvelopeBodyFaultDetail
        {

            private string textField;

            public string Text
            {
                get
                {
                    return this.textField;
                }
                set
                {
                    this.textField = value;
                }
            }
        }
#pragma warning restore

        #endregion

        #region enumerations

        /// <summary>
        /// Unknown is the first member, so it has value 0, which is what Enum.TryParse leaves in
        /// its out argument on failure; other member names must equal the unprefixed code text
        /// exactly, because the parse is case-sensitive.
        /// </summary>
        public enum SoapFaultCode
        { 
            Unknown,
            VersionMismatch,
            MustUnderstand,
            DataEncodingUnknown,
            Sender,
            Receiver
        }

        /// <summary>
        /// Same scheme as SoapFaultCode, applied only to the first Subcode level; the second-level
        /// subcode is not read by any property.
        /// </summary>
        public enum SoapFaultSubCode
        { 
            Unknown,
            WellFormed,
            TagMismatch,
            Tag,
            Namespace,
            MissingAttr,
            ProhibAtt,
            InvalidArgs,
            InvalidArgVal,
            UnknownAction,
            OperationProhibited,
            NotAuthorized,
            ActionNotSupported,
            Action,
            OutofMemory,
            CriticalError
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Prefixes, not URIs, that the received document's root binds to the error and envelope
        /// namespaces. They stay null for objects from the public constructor, or when the root
        /// declares no such binding, and then no prefix is stripped.
        /// </summary>
        private string m_errorNameSpace = null;
        private string m_envelopeNameSpace = null;

        /// <summary>
        /// The private constructor rejects null here, yet the properties still walk it with
        /// null-conditional access, so any missing child yields Unknown or null rather than an
        /// exception.
        /// </summary>
        private readonly Envelope m_envelope;

        #endregion

        #region properties

        /// <summary>
        /// Fault code of the soap error.
        /// </summary>
        public SoapFaultCode FaultCode
        {
            get
            {
                // Starts at Unknown so a missing Code element, or text that matches no member,
                // returns Unknown.
                SoapFaultCode faultCode = SoapFaultCode.Unknown;

                if (m_envelope?.Body?.Fault?.Code?.Value != null)
                {
                    string code = m_envelope.Body.Fault.Code.Value;
                    if (null != m_envelopeNameSpace)
                    {
                        // Only the prefix bound to the envelope namespace is removed: with prefix
                        // 's', 's:Receiver' becomes 'Receiver'; 'x:Receiver' under another prefix
                        // stays whole and then fails to parse.
                        if (code.StartsWith(m_envelopeNameSpace + ":", StringComparison.CurrentCulture))
                        {
                            code = code[(m_envelopeNameSpace.Length + 1)..];
                        }
                    }

                    // The result is discarded because a failed parse already leaves faultCode at
                    // Unknown (0).
                    _ = Enum.TryParse<SoapFaultCode>(code, out faultCode);
                }

                return faultCode;
            }
        }

        /// <summary>
        /// Fault subcode of the soap error.
        /// </summary>
        public SoapFaultSubCode FaultSubCode
        {
            get
            {
                SoapFaultSubCode subCode = SoapFaultSubCode.Unknown;
                if (m_envelope?.Body?.Fault?.Code?.Subcode?.Value != null)
                {
                    string subCodeStr = m_envelope.Body.Fault.Code.Subcode.Value;
                    // Uses the error-namespace prefix, unlike FaultCode, so a subcode written with
                    // the envelope prefix is left whole and parses to Unknown.
                    if (null != m_errorNameSpace)
                    {
                        if (subCodeStr.StartsWith(m_errorNameSpace + ":", StringComparison.CurrentCulture))
                        {
                            subCodeStr = subCodeStr[(m_errorNameSpace.Length + 1)..];
                        }
                    }

                    // For example, with 'e' bound to the error namespace, 'e:NotAuthorized'
                    // becomes 'NotAuthorized' and maps to SoapFaultSubCode.NotAuthorized.
                    _ = Enum.TryParse<SoapFaultSubCode>(subCodeStr, out subCode);
                }
                return subCode;
            }
        }

        /// <summary>
        /// Description of the error.
        /// </summary>
        public string FaultReason => m_envelope?.Body?.Fault?.Reason?.Text?.Value;

        /// <summary>
        /// Detail description of the error.
        /// </summary>
        public string Detail => m_envelope?.Body?.Fault?.Detail?.Text;

        #endregion

        /// <summary>
        /// Used for creating this object from a builder thus we can generate these objects.
        /// </summary>
        public SoapError(string faultCode, string subcode1, string subcode2, string reason)
            : base(OnvifMessageType.SoapError)
        {
            // Builds the whole fault tree at once. The first Subcode element is always created,
            // even when subcode1 is null or blank, while the second level appears only when
            // subcode2 has non-whitespace text. The reason is tagged xml:lang 'en'.
            var env = new Envelope()
            {
                Body = new EnvelopeBody()
                {
                    Fault = new EnvelopeBodyFault()
                    {
                        Code = new EnvelopeBodyFaultCode()
                        {
                            Value = faultCode,
                            Subcode = new EnvelopeBodyFaultCodeSubcode()
                            {
                                Value = subcode1,
                                Subcode = !string.IsNullOrWhiteSpace(subcode2) == true ? new EnvelopeBodyFaultCodeSubcodeSubcode() { Value = subcode2 } : null
                            }
                        },
                        Reason = new EnvelopeBodyFaultReason()
                        {
                            Text = new EnvelopeBodyFaultReasonText()
                            {
                                lang = "en",
                                Value = reason
                            }
                        }
                    }
                }
            };

            m_envelope = env;
        }

        /// <summary>
        /// Generic constructor.
        /// </summary>
        private SoapError(Envelope envelope, IDictionary<string, string> namespaces)
            : base(OnvifMessageType.SoapError)
        {
            // A null envelope throws ArgumentNullException; a null namespaces dictionary is
            // allowed and simply leaves both prefixes null.
            m_envelope = envelope ?? throw new ArgumentNullException(nameof(envelope));
            if (null != namespaces)
            {
                foreach (var pair in namespaces)
                {
                    // Keys are prefixes and values are namespace URIs, as returned by
                    // GetNamespacesInScope, so switching on the URI finds the prefix the document
                    // used. If two prefixes map to the same URI, the one visited last wins.
                    switch (pair.Value)
                    {
                        case SoapEnvelopeNameSpace:
                            m_envelopeNameSpace = pair.Key;
                            break;
                        case OnvifErrorNameSpace:
                            m_errorNameSpace = pair.Key;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Create an object
        /// </summary>
        public static SoapError CreateObject(OnvifLogger logger, string rawstring)
        {
            SoapError message = null;

            // The base deserializer must yield an Envelope; any other result, including null,
            // makes the method return null without further parsing.
            if (OnvifMessage.CreateObject(logger, typeof(Envelope), rawstring) is Envelope env)
            {
                XPathDocument doc = null;

                try
                {
                    // This second parse only recovers namespace prefixes, which the deserialized
                    // Envelope does not keep. The string is turned into ASCII bytes first, so
                    // characters outside ASCII become '?' in this copy.
                    using (var stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(rawstring)))
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        doc = new XPathDocument(reader);
                    }
                }
                catch (XmlException)
                {
                }

                // If the ASCII bytes were rejected, the string is tried again as UTF-16 bytes.
                // XmlException from either attempt is swallowed; if both fail, doc stays null and
                // null is returned even though deserialization succeeded.
                if (null == doc)
                {
                    try
                    {
                        using (var stream = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(rawstring)))
                        using (XmlReader reader = XmlReader.Create(stream))
                        {
                            doc = new XPathDocument(reader);
                        }
                    }
                    catch (XmlException)
                    {
                    }
                }

                if (null != doc)
                {
                    var nav = doc.CreateNavigator();
                    // Moves to the first element, the root, so only declarations in scope there
                    // are collected (the xml prefix excluded); a prefix declared only on an inner
                    // element is not found, and codes using it keep their prefix.
                    nav.MoveToFollowing(XPathNodeType.Element);

                    message = new SoapError(env, nav.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml));
                }
            }

            return message;
        }

        /// <summary>
        /// Serializes the held envelope through the base helper with the same Envelope type used
        /// for reading, so built and parsed faults take the same path.
        /// </summary>
        public override string GetString()
        {
            return OnvifMessage.CreateString(typeof(Envelope), m_envelope);
        }
    }
}
