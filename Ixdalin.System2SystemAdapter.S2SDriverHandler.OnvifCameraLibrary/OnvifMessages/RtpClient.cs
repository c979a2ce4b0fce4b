/*
 * Sets up an RTSP session with a camera over one TCP connection and turns the interleaved RTP
 * packets that follow into events. Initialize opens the socket, starts the background receive
 * loop, and then sends OPTIONS, DESCRIBE, SETUP and PLAY in that order. Each step runs only if the
 * previous one got a reply. A 401 on OPTIONS triggers a digest retry, and the challenge is then
 * reused for every later request. SendCommandAndWait and the receive loop share m_lastResponse and
 * m_responseReceived to pass each reply from the reader to the waiting sender. After a successful
 * PLAY, a timer re-sends DESCRIBE to keep the session active.
 */
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Globalization;
using System.Security.Cryptography;
using Timer = System.Timers.Timer;


namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{
#pragma warning disable
    /// <summary>
    /// Owns the TCP connection, the heartbeat timer and the reply signal; Shutdown releases the
    /// connection and timer, and Dispose releases all three.
    /// </summary>
    internal class RtpClient : IDisposable
    {
        /// <summary>
        /// Base RTSP request: it renders the request line, CSeq and optional Authorization line. It
        /// does not render the blank line that ends the headers; each subclass appends that itself.
        /// </summary>
        private class RtcpMessage
        {
            /// <summary>
            /// Static, so the CSeq counter is shared by every request of every RtpClient in the
            /// process, heartbeats included.
            /// </summary>
            private static int m_sequenceNumber;
            private readonly string m_messType;
            private readonly Uri m_baseUri;
            private readonly int m_cseq;

            protected Uri BaseUri => m_baseUri;

            protected RtcpMessage(string messageType, Uri baseUri)
            {
                m_messType = messageType;
                m_baseUri = baseUri;
                // Pre-increments the shared counter, so the first request built gets CSeq 1, the
                // next 2, and so on.
                m_cseq = m_sequenceNumber = m_sequenceNumber + 1;
            }

            public string MessageType => m_messType;

            // digest authorization line of the request, empty while the camera asks for none
            public string Authorization { get; set; } = string.Empty;

            /// <summary>
            /// Builds one complete header line ending in CRLF. Both the OPTIONS retry and
            /// SendCommandAndWait use it, so every authorized request has the same shape.
            /// </summary>
            public static string DigestAuthorization(string userName, string realm, string nonce, Uri uri, string response)
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "Authorization: Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"\r\n",
                    userName,
                    realm,
                    nonce,
                    uri,
                    response);
            }

            /// <summary>
            /// Example with no auth: "DESCRIBE &lt;uri&gt; RTSP/1.0\r\nCSeq: 7\r\n", which is still
            /// missing the final blank line.
            /// </summary>
            public override string ToString()
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} {1} RTSP/1.0\r\nCSeq: {2}\r\n{3}",
                    m_messType,
                    m_baseUri,
                    m_cseq,
                    Authorization);
            }
        }

        private class RtcpOptionsMessage : RtcpMessage
        {
            private readonly string m_userName;
            private readonly string m_realm;
            private readonly string m_nonce;
            private readonly string m_response;

            public RtcpOptionsMessage(Uri baseUri)
                : base("OPTIONS", baseUri)
            {
                
            }

            /// <summary>
            /// Used only for the retry after a 401, carrying the realm and nonce from the challenge
            /// and the precomputed digest.
            /// </summary>
            public RtcpOptionsMessage(Uri baseUri, string userName, string realm, string nonce, string response)
                : base("OPTIONS", baseUri)
            {
                m_userName = userName;
                m_realm = realm;
                m_nonce = nonce;
                m_response = response;
            }

            public override string ToString()
            {
                var command = new StringBuilder(base.ToString());

                // The digest line is added only when all four values are non-blank. The first
                // OPTIONS therefore goes out without one.
                if (string.IsNullOrWhiteSpace(m_userName) == false &&
                    string.IsNullOrWhiteSpace(m_realm) == false &&
                    string.IsNullOrWhiteSpace(m_nonce) == false &&
                    string.IsNullOrWhiteSpace(m_response) == false)
                {
                    command.Append(DigestAuthorization(m_userName, m_realm, m_nonce, BaseUri, m_response));
                }

                command.Append("\r\n");

                return command.ToString();
            }
        }

        private class RtcpDescribeMessage : RtcpMessage
        {
            public RtcpDescribeMessage(Uri baseUri)
                : base("DESCRIBE", baseUri)
            {
            }

            public override string ToString()
            {
                var command = new StringBuilder(base.ToString());
                command.Append("\r\n");

                return command.ToString();
            }
        }

        private class RtcpSetupMessage : RtcpMessage
        {
            public RtcpSetupMessage(Uri baseUri)
                : base("SETUP", baseUri)
            {
            }

            public override string ToString()
            {
                var command = new StringBuilder(base.ToString());
                // Asks for RTP and RTCP interleaved on this same TCP connection on channels 0 and
                // 1. That is why OnReceive finds media frames mixed with RTSP replies on one
                // stream.
                command.Append("Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n");
                command.Append("\r\n");

                return command.ToString();
            }
        }

        private class RtcpPlayMessage : RtcpMessage
        {
            private readonly string m_session;

            public RtcpPlayMessage(Uri baseUri, string session)
                : base("PLAY", baseUri)
            {
                // The session id comes from the SETUP reply. If that reply had no Session header,
                // it is empty and an empty Session header is sent.
                m_session = session;
            }

            public override string ToString()
            {
                var command = new StringBuilder(base.ToString());
                command.Append(string.Format(
                    CultureInfo.InvariantCulture,
                    "Session: {0}\r\n",
                    m_session));
                // An open-ended normal play time range starting at zero.
                command.Append("Range: npt=0.000-\r\n");
                command.Append("\r\n");

                return command.ToString();
            }
        }

        /// <summary>
        /// Parsed form of one RTSP reply; the numeric fields stay at -1 when their header is
        /// missing or does not parse.
        /// </summary>
        private class RtpResponse
        {
            private const string RSTP_HEADER = "RTSP/1.0";
            private const string CSEQ_HEADER = "CSeq: ";
            private const string SESSION_HEADER = "Session: ";
            private const string WWW_AUTH = "WWW-Authenticate: ";
            private const string CONTENT_LENGTH = "Content-Length: ";
            private const string TRANSPORT = "Transport: ";

            private int m_contentLength;
            private AuthenticateHeader m_authenticateHeader;
            public AuthenticateHeader Header => m_authenticateHeader;
            private string m_session = string.Empty;
            private int m_cseq = -1;
            private int m_responseCode = -1;
            private string m_responseText = string.Empty;
            private string m_body = string.Empty;
            private string m_ssrc = string.Empty;

            public string Session { get => m_session; set => m_session = value; }
            public int ContentLength { get => m_contentLength; set => m_contentLength = value; }
            public int CSeq { get => m_cseq; set => m_cseq = value; }
            public int ResponseCode { get => m_responseCode; set => m_responseCode = value; }
            public string ResponseText { get => m_responseText; set => m_responseText = value; }
            public string Body { get => m_body; set => m_body = value; }
            public string SSRC { get => m_ssrc; set => m_ssrc = value; }

            /// <summary>
            /// Reads header lines until the first blank line and collects everything after it as
            /// the body. Blank or null input gives an empty response with ResponseCode -1.
            /// </summary>
            public static RtpResponse Parse(string rawAnswer)
            {
                RtpResponse message = new RtpResponse();

                if (string.IsNullOrWhiteSpace(rawAnswer) == false)
                {
                    StringBuilder body = new StringBuilder();
                    bool inHeader = true;
                    string[] lines = rawAnswer.Split('\n');
                    foreach (string line in lines)
                    {
                        string curLine = line.Trim('\r');

                        if (inHeader == true)
                        {
                            // Header names are matched case-insensitively. Transport parameter
                            // names and the WWW-Authenticate parameter names are matched
                            // case-sensitively.
                            if (curLine.StartsWith(RSTP_HEADER, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                string[] response = curLine.Split(' ');
                                // Only a status line of exactly three space-separated parts is
                                // used. "RTSP/1.0 200 OK" sets code 200, but "RTSP/1.0 454 Session
                                // Not Found" has five parts and leaves the code at -1.
                                if (3 == response.Length)
                                {
                                    if (!int.TryParse(response[1], out int responseCode))
                                    {
                                        message.ResponseCode = -1;
                                    }
                                    else
                                    {
                                        message.ResponseCode = responseCode;
                                    }
                                    message.ResponseText = response[2];
                                }
                            }
                            else if (curLine.StartsWith(CSEQ_HEADER, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                if (!int.TryParse(curLine.Substring(CSEQ_HEADER.Length), out int cseq))
                                {
                                    message.CSeq = -1;
                                }
                                else
                                {
                                    message.CSeq = cseq;
                                }
                            }
                            else if (curLine.StartsWith(SESSION_HEADER, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                var sessionData = curLine.Substring(SESSION_HEADER.Length);
                                // Drops parameters after the id: "Session: 12345678;timeout=60"
                                // yields "12345678".
                                var ids = sessionData.IndexOf(';');
                                if (ids == -1)
                                {
                                    message.Session = sessionData;
                                }
                                else
                                {
                                    message.Session = sessionData.Substring(0, ids);
                                }
                            }
                            else if (curLine.StartsWith(CONTENT_LENGTH, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                if (!int.TryParse(curLine.Substring(CONTENT_LENGTH.Length), out int length))
                                {
                                    message.ContentLength = 0;
                                }
                                else
                                {
                                    message.ContentLength = length;
                                }
                            }
                            else if (curLine.StartsWith(TRANSPORT, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                var transportData = curLine.Substring(TRANSPORT.Length);
                                if (string.IsNullOrWhiteSpace(transportData) == false)
                                {
                                    // Takes the ssrc parameter value as text. For example,
                                    // "RTP/AVP/TCP;unicast;interleaved=0-1;ssrc=1A2B3C4D" yields
                                    // "1A2B3C4D".
                                    var transports = transportData.Split(';');
                                    foreach (var transport in transports)
                                    {
                                        var sub = transport.Split('=');
                                        if (2 == sub.Length && sub[0] == "ssrc")
                                        {
                                            message.SSRC = sub[1];
                                        }
                                    }
                                }
                            }
                            else if (curLine.StartsWith(WWW_AUTH, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                message.m_authenticateHeader = AuthenticateHeader.Parse(curLine);
                            }
                            else if (string.IsNullOrWhiteSpace(curLine) == true)
                            {
                                // Once the header/body separator is seen, every further line,
                                // blank ones included, goes to the body.
                                inHeader = false;
                            }
                        }
                        else
                        {
                            // AppendLine re-adds a line break using Environment.NewLine after the
                            // CR and LF were stripped. The body's line endings therefore follow
                            // the platform, not the wire.
                            body.AppendLine(curLine);
                        }
                    }

                    message.Body = body.ToString();
                }

                return message;
            }

            /// <summary>
            /// Parameters of a digest challenge. Only Realm and Nonce feed the authorization code.
            /// </summary>
            public class AuthenticateHeader
            {
                private string m_realm;
                private string m_nonce;
                private string m_opaque;
                private string m_stale;
                private string m_algorithm;

                public string Realm { get => m_realm; set => m_realm = value; }
                public string Opaque { get => m_opaque; set => m_opaque = value; }
                public string Nonce { get => m_nonce; set => m_nonce = value; }
                public string Stale { get => m_stale; set => m_stale = value; }
                public string Algorithm { get => m_algorithm; set => m_algorithm = value; }

                public static AuthenticateHeader Parse(string rawString)
                {
                    AuthenticateHeader header = new AuthenticateHeader();                    
                    // The value must contain a space after the scheme name. Otherwise IndexOf
                    // returns -1 and Substring throws ArgumentOutOfRangeException.
                    string str = rawString.Substring(WWW_AUTH.Length);
                    var firstSpaceIndex = str.IndexOf(' ');
                    string[] tokens = str.Substring(firstSpaceIndex).Trim(' ').Split(',');
                    foreach (var token in tokens)
                    {
                        // Splitting at the first '=' only keeps any '=' inside a value, such as
                        // base64 padding in a nonce.
                        var split = token.Trim(' ').Split(new[] { '=' }, 2);
                        if (2 == split.Length)
                        {
                            switch (split[0])
                            {
                                case "realm":
                                    // Example: realm="cam" becomes cam. The quotes and backslashes
                                    // are trimmed only at the ends of the value.
                                    header.Realm = split[1].Trim(new char[] { '\\', '"' });
                                    break;
                                case "nonce":
                                    header.Nonce = split[1].Trim(new char[] { '\\', '"' });
                                    break;
                                case "opaque":
                                    header.Opaque = split[1].Trim(new char[] { '\\', '"' });
                                    break;
                                case "stale":
                                    // Stale and algorithm are stored as received, without trimming
                                    // quotes.
                                    header.Stale = split[1];
                                    break;
                                case "algorithm":
                                    header.Algorithm = split[1];
                                    break;
                            }
                        }
                    }
                    return header;
                }
            }
        }

        /// <summary>
        /// Raised on the receive task once a packet with the marker bit set completes a message.
        /// The text is the ASCII payload of all packets since the previous event.
        /// </summary>
        public event EventHandler<RtpPacketEventArgs> RtpMessageReceived;

        private const int RTP_PORT = 554;
        private const int RECEIVE_BUFFER_SIZE = 4096;
        private const int RECEIVE_TIMEOUT = 1000;
        /// <summary>
        /// Just under a minute, in milliseconds, between heartbeat DESCRIBE requests.
        /// </summary>
        private const int HEART_BEAT_TIMEOUT = 59000;  

        private readonly Uri m_baseUri;
        private readonly string m_userName;
        private readonly string m_password;

        private TcpClient m_tcpClient;
        private readonly object m_sendLocker = new object();

        private RtpResponse m_lastResponse;
        private RtpResponse.AuthenticateHeader m_authenticateHeader;
        /// <summary>
        /// Set by the receive loop when a reply is parsed, and reset by the sender just before each
        /// write.
        /// </summary>
        private ManualResetEvent m_responseReceived = new ManualResetEvent(false);
        /// <summary>
        /// Accumulates payload text across packets until the marker bit. Only the receive task
        /// touches it.
        /// </summary>
        private string m_totalMsg = string.Empty;

        private Timer m_heartBeatTimer;
        private bool m_bInitialized = false;
        private bool m_bDisposed = false;

        public RtpClient(Uri streamUri, string username, string password)
        {
            // Appends the fixed suffix to the string form of the URI. The result is the connect
            // target and the request URI of every message.
            m_baseUri = new Uri(streamUri + "&vcd=2");
            m_userName = username ?? string.Empty;
            m_password = password ?? string.Empty;
        }

        public bool Initialize()
        {
            bool succeeded = false;

            // Must be true before the receive task starts, because OnReceive loops only while it
            // stays true.
            m_bInitialized = true;

            // Connects synchronously and throws on failure. A missing or non-positive port falls
            // back to 554.
            m_tcpClient = new TcpClient(m_baseUri.Host, m_baseUri.Port <= 0 ? RTP_PORT : m_baseUri.Port);

            _ = Task.Run(() => OnReceive());

            // send options
            RtpResponse response = SendCommandAndWait(new RtcpOptionsMessage(m_baseUri));

            // Only a 401 leads to the digest retry. Other error codes still let the sequence move
            // on to DESCRIBE.
            if (null != response && response.ResponseCode == 401)
            {
                // send options with auth
                var authenticateHeader = response.Header;
                var digest = CreateNonceResponse(m_userName, m_password, response.Header.Realm, "OPTIONS", m_baseUri.AbsoluteUri, response.Header.Nonce);
                // m_authenticateHeader is still null here, so SendCommandAndWait adds no second
                // Authorization line. The digest comes only from this message's own fields.
                response = SendCommandAndWait(new RtcpOptionsMessage(m_baseUri, m_userName, response.Header.Realm, response.Header.Nonce, digest));

                // the camera asks the same of every request that follows
                m_authenticateHeader = authenticateHeader;
            }

            // send describe
            if (null != response)
            {
                response = SendCommandAndWait(new RtcpDescribeMessage(m_baseUri));
            }

            // send setup
            if (null != response)
            {
                response = SendCommandAndWait(new RtcpSetupMessage(m_baseUri));
            }

            // send play
            if (null != response)
            {
                // SETUP's Session value is carried into PLAY. Success requires PLAY to return
                // exactly 200.
                response = SendCommandAndWait(new RtcpPlayMessage(m_baseUri, response.Session));
                succeeded = null != response && response.ResponseCode == 200;
            }

            if (succeeded == true)
            {
                // System.Timers.Timer repeats by default, so DESCRIBE is sent every interval until
                // Shutdown or Dispose.
                m_heartBeatTimer = new Timer(HEART_BEAT_TIMEOUT);
                m_heartBeatTimer.Elapsed += OnHeartbeatTimerElapsed;
                m_heartBeatTimer.Start();
            }
            else
            {
                // Clearing the flag and closing the socket lets the receive loop end, either on
                // its next check or when its blocked Read fails.
                m_bInitialized = false;
                m_tcpClient.Close();
                m_tcpClient = null;
            }

            return succeeded;
        }

        /// <summary>
        /// The same teardown as a failed Initialize, plus stopping the heartbeat. The reply signal
        /// is kept, so Initialize can be called again.
        /// </summary>
        public void Shutdown()
        {
            m_bInitialized = false;

            if (m_heartBeatTimer != null)
            {
                m_heartBeatTimer.Stop();
                m_heartBeatTimer.Dispose();
                m_heartBeatTimer = null;
            }

            if (m_tcpClient != null)
            {
                m_tcpClient.Close();
                m_tcpClient = null;
            }
        }

        /// <summary>
        /// Sends one request and waits up to one second for a reply. It returns null on timeout, on
        /// I/O, disposed or not-connected errors, or once the socket or signal has been released.
        /// </summary>
        private RtpResponse SendCommandAndWait(RtcpMessage command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            RtpResponse response = null;
            // After a 401 challenge, each request gets a fresh digest computed for its own method
            // with the stored realm and nonce.
            if (m_authenticateHeader != null)
            {
                command.Authorization = RtcpMessage.DigestAuthorization(m_userName, m_authenticateHeader.Realm, m_authenticateHeader.Nonce, m_baseUri,
                    CreateNonceResponse(m_userName, m_password, m_authenticateHeader.Realm, command.MessageType, m_baseUri.AbsoluteUri, m_authenticateHeader.Nonce));
            }
            var bytes = Encoding.ASCII.GetBytes(command.ToString());
            // The lock keeps at most one request waiting, so the heartbeat cannot take a reply
            // meant for Initialize.
            lock (m_sendLocker)
            {
                if (m_tcpClient != null && m_responseReceived != null)
                {
                    try
                    {
                        var ns = m_tcpClient.GetStream();
                        // Resetting before writing means a Set left over from an earlier reply
                        // cannot release this wait early.
                        m_responseReceived.Reset();
                        ns.Write(bytes, 0, bytes.Length);
                        // The reply is paired with the request only by timing: it is whatever the
                        // receive loop parsed after the reset. Taking it also clears it.
                        if (m_responseReceived.WaitOne(RECEIVE_TIMEOUT) == true && m_lastResponse != null)
                        {
                            response = m_lastResponse;
                            m_lastResponse = null;
                        }
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch(InvalidOperationException)
                    {
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Runs on a pool task for the life of the connection. Each Read chunk is handled either as
        /// a whole RTSP reply or as one interleaved RTP frame.
        /// </summary>
        private void OnReceive()
        {
            if (m_tcpClient != null)
            {
                var ns = m_tcpClient.GetStream();
                byte[] bytes = new byte[RECEIVE_BUFFER_SIZE];
                while (m_bInitialized == true)
                {
                    try
                    {
                        int count = ns.Read(bytes, 0, RECEIVE_BUFFER_SIZE);
                        // A zero-byte read means the camera closed the connection, so the loop
                        // ends.
                        if (count == 0)
                        {
                            break;
                        }
                        if (count > 0)
                        {
                            var result = Encoding.ASCII.GetString(bytes, 0, count);
                            // Any chunk starting with the RTSP status prefix is parsed whole as
                            // one reply and wakes the waiting sender.
                            if (result.StartsWith("RTSP/1.0", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                m_lastResponse = RtpResponse.Parse(result);
                                m_responseReceived.Set();
                            }
                            else
                            {
                                // Frame layout: '$', channel, a 2-byte big-endian length, then the
                                // 12-byte fixed RTP header. Sixteen bytes are needed to reach the
                                // end of the SSRC.
                                if (count > 15)
                                {
                                    // Example: bytes 0x01 and 0x2C give a length of 300. Lengths
                                    // outside 17 to 1499 are dropped.
                                    var size = (ushort)(bytes[2] << 8 | bytes[3]);
                                    if (size > 16 && size < 1500)
                                    {
                                        //Mark, 0 bit of 8
                                        var completed = (bytes[5] >= 128);
                                        // The RTP timestamp and SSRC sit at bytes 4 to 7 and 8 to
                                        // 11 of the RTP header, which is offset 4 past the
                                        // interleave prefix.
                                        var timestamp = (uint)bytes[8] << 24 | (uint)bytes[9] << 16 | (uint)bytes[10] << 8 | bytes[11];
                                        var ssrc = (uint)bytes[12] << 24 | (uint)bytes[13] << 16 | (uint)bytes[14] << 8 | bytes[15];
                                        // The payload starts right after the fixed header, so the
                                        // code assumes no CSRC entries or header extension. The
                                        // bytes are decoded as ASCII text.
                                        var rawData = Encoding.ASCII.GetString(bytes, 16, count - 16);

                                        m_totalMsg += rawData;

                                        // Only the marker packet raises the event, and size is
                                        // that last packet's length rather than the total.
                                        if (completed == true)
                                        {
                                            RtpMessageReceived?.Invoke(this, new RtpPacketEventArgs(completed, timestamp, size, ssrc, m_totalMsg));
                                            m_totalMsg = string.Empty;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // Closing the socket in Shutdown or Dispose makes the blocked Read throw,
                        // which ends the loop here.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. Its reply is read and discarded under the same lock as other
        /// requests.
        /// </summary>
        private void OnHeartbeatTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SendCommandAndWait(new RtcpDescribeMessage(m_baseUri));
        }

        /// <summary>
        /// Digest response without qop: MD5(user:realm:password), then MD5(method:uri), then
        /// MD5(HA1:nonce:HA2), each as lowercase hex.
        /// </summary>
        private static string CreateNonceResponse(string username, string password, string realm, string method, string digestURI, string nonce)
        {
            string HA1 = CreateMD5(string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", username, realm, password));
            string HA2 = CreateMD5(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", method, digestURI));
            string nonceResponse = CreateMD5(string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", HA1, nonce, HA2));
            return nonceResponse;
        }

        private static string CreateMD5(string input)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Encoding.ASCII turns any non-ASCII character into '?', so such credentials hash
                // differently from their UTF-8 form.
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // Sixteen hash bytes become 32 lowercase hex characters, the form digest
                    // authentication compares.
                    sb.Append(hashBytes[i].ToString("x2", CultureInfo.InvariantCulture));
                }
                return sb.ToString();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_bDisposed flag makes repeated calls harmless. Disposing the signal first makes
        /// later SendCommandAndWait calls return null without writing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_bDisposed)
            {
                if (disposing)
                {
                    if (m_responseReceived != null)
                    {
                        m_responseReceived.Dispose();
                        m_responseReceived = null;
                    }

                    if (m_heartBeatTimer != null)
                    {
                        m_heartBeatTimer.Stop();
                        m_heartBeatTimer.Dispose();
                        m_heartBeatTimer = null;
                    }

                    if (m_tcpClient != null)
                    {
                        m_tcpClient.Close();
                        m_tcpClient = null;
                    }
                }
                m_bDisposed = true;
            }
        }
    }
#pragma warning restore
}
