/*
 * Splits a raw HTTP response string into header and body. HttpHeader.Create scans
 * newline-separated lines, picking up Content-Length, until it reaches an empty line or one
 * holding only a carriage return. HttpMessage.Create then takes everything after that blank line
 * as the body, or returns null when no blank line was found.
 */
using System;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class HttpMessage
    {
        /// <summary>
        /// Stores only lengths derived from the raw text; the raw header string is kept but not
        /// exposed.
        /// </summary>
        private class HttpHeader
        {
            private const string CONTENT_LENGTH = "Content-Length: ";

            private readonly string m_rawHeader;
            private int m_contentLength;
            private int m_headerLength;

            public int ContentLength => m_contentLength;

            public int HeaderLength => m_headerLength;

            private HttpHeader(string rawHeader, int contentLength, int headerLength)
            {
                m_rawHeader = rawHeader ?? throw new ArgumentNullException("rawHeader");
                m_contentLength = contentLength;
                m_headerLength = headerLength;
            }

            /// <summary>
            /// Traced on "HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nhi": the lines add offsets
            /// 17, 36, then 38 at the lone "\r", so headerLength is 38 and the body "hi" starts
            /// there. The offset check means a trailing newline that ends the string is not taken
            /// as the blank line.
            /// </summary>
            public static HttpHeader Create(string rawMessage)
            {
                if (rawMessage == null)
                {
                    throw new ArgumentNullException("rawMessage");
                }

                // GET/POST url HTTP/1.1
                // [Header:Value]
                // [\r] 
                int headerOffset = 0;
                int headerLength = 0;
                int contentLength = 0;

                bool completedHeader = false;
                string[] lines = rawMessage.Split('\n');

                foreach (string line in lines)
                {
                    headerOffset += line.Length + 1;

                    if ((line == "\r" || string.IsNullOrEmpty(line)) && headerOffset <= rawMessage.Length)
                    {
                        headerLength = headerOffset;
                        completedHeader = true;
                        break;
                    }

                    if (line.StartsWith(CONTENT_LENGTH, StringComparison.OrdinalIgnoreCase))
                    {
                        // A value that does not parse becomes 0; the matched prefix requires a
                        // space after the colon.
                        contentLength = int.TryParse(line.Substring(CONTENT_LENGTH.Length), out contentLength) ? contentLength : 0;
                    }
                }

                HttpHeader header = null;
                if (completedHeader)
                {
                    header = new HttpHeader(rawMessage.Substring(0, headerLength), contentLength, headerLength);
                }

                return header;
            }
        }

        private HttpHeader m_header;
        private string m_body;

        public int BodyLength { get => m_body.Length; }
        public string Body { get => m_body; }

        /// <summary>
        /// ExpectedLength and ReceivedLength agree once the whole declared body has arrived.
        /// </summary>
        public int ExpectedLength { get => this.m_header.HeaderLength + this.m_header.ContentLength; }
        public int ReceivedLength { get => this.m_header.HeaderLength + m_body.Length; }

        /// <summary>
        /// A null message throws ArgumentNullException from HttpHeader.Create; a message without a
        /// blank line yields null.
        /// </summary>
        public static HttpMessage Create(string rawMessage)
        {
            HttpMessage message = null;
            HttpHeader header = HttpHeader.Create(rawMessage);
            if (header != null)
            {
                message = new HttpMessage(header, rawMessage.Substring(header.HeaderLength));
            }

            return message;
        }

        private HttpMessage(HttpHeader header, string body)
        {
            m_header = header ?? throw new ArgumentNullException("header");
            m_body = body ?? throw new ArgumentNullException("body");
        }
    }
}
