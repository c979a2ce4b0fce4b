/*
 * Wraps a TCP connection to a remote controller and exposes each protocol command as a blocking
 * method that returns a TOIErrorCode. TLS 1.2 is used unless the caller asks otherwise. Connect
 * opens the socket, hands the stream to the inherited connection through Initialize, and logs in.
 * Every other command method checks IsConnected, builds a request message, waits for the reply
 * through SendMessageAndWait and maps the reply's OI_ERROR through TranslateErrorCode. Lists cross
 * the wire as comma-joined strings in both directions. Unsolicited notifications reach the private
 * Handle_ methods registered in the constructor, which raise .NET events; keep-alives are answered
 * directly.
 */
namespace Ixdalin.PRAESENSA.OpenInterface
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Inherits socket reading, message dispatch, SendMessage, SendMessageAndWait, IsConnected and
    /// Terminate from OpenInterfaceNetConnection; this class adds only request building, reply
    /// interpretation and event raising. One instance carries one session at a time: while
    /// IsConnected is true, a second Connect returns OIERROR_ALREADY_LOGGED_IN without touching the
    /// existing connection.
    /// </summary>
    public class OpenInterfaceNetClient : OpenInterfaceNetConnection
    {
        /// <summary>
        /// Static, so it gathers LogError messages from every client instance in the process.
        /// LogError raises it with a null sender, so a handler cannot tell which connection
        /// produced the message. A handler attached here stays attached for the life of the process
        /// unless it is removed.
        /// </summary>
        public static event EventHandler<OIErrorLoggingEventArgs> ErrorLogging;

        /// <summary>
        /// Fed by Handle_OIP_NotifyCall with the call id and call state of each OIP_NotifyCall;
        /// nothing is raised if no handler is attached when the notification is dispatched.
        /// </summary>
        public event EventHandler<OICallStateChangedEventArgs> CallStateChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyResources with the split resource list, call id, priority and
        /// state carried by the notification.
        /// </summary>
        public event EventHandler<OIResourceStateEventArgs> ResourceStateChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyResourceFaultStates with the split resource list and one fault
        /// state that applies to the whole list.
        /// </summary>
        public event EventHandler<OIResourceFaultStateEventArgs> ResourceFaultStateChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyBgmRouting with the channel, its split routing list and the
        /// Added flag.
        /// </summary>
        public event EventHandler<OIBgmRoutingChangedEventArgs> BgmRoutingChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyBgmVolume with a single zone name and its volume; nothing is
        /// split.
        /// </summary>
        public event EventHandler<OIBgmVolumeChangedEventArgs> BgmVolumeChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyAlarm with the alarm type and alarm state.
        /// </summary>
        public event EventHandler<OIAlarmStateChangedEventArgs> AlarmUpdate;

        /// <summary>
        /// Fed by Handle_OIP_NotifyUnitCount with the unit count value.
        /// </summary>
        public event EventHandler<OIUnitCountChangedEventArgs> UnitCountChanged;

        /// <summary>
        /// Fed by Handle_OIP_NotifyDiagEvent with the action and the diagnostic event object.
        /// </summary>
        public event EventHandler<OIDiagEventEventArgs> DiagEventNotification;

        /// <summary>
        /// Fed by Handle_OIP_NotifyVirtualControlInputState with the input names exactly as
        /// received, unsplit, and their state.
        /// </summary>
        public event EventHandler<OIVirtualControlInputStateChangedEventArgs> VirtualControlInputStateChanged;

        /// <summary>
        /// Each RegisterMessageDelegate call ties an incoming message type to the handler that the
        /// inherited receive path invokes for it. Registration happens here, before Connect can be
        /// called, so handlers are in place before any traffic arrives. The events above are raised
        /// only from these handlers, so a message type missing from this list never reaches a
        /// subscriber.
        /// </summary>
        public OpenInterfaceNetClient()
        {
            this.RegisterMessageDelegate(typeof(OIP_NotifyResources), this.Handle_OIP_NotifyResources);
            this.RegisterMessageDelegate(typeof(OIP_NotifyResourceFaultState), this.Handle_OIP_NotifyResourceFaultStates);
            this.RegisterMessageDelegate(typeof(OIP_NotifyBgmRouting), this.Handle_OIP_NotifyBgmRouting);
            this.RegisterMessageDelegate(typeof(OIP_NotifyBgmVolume), this.Handle_OIP_NotifyBgmVolume);
            this.RegisterMessageDelegate(typeof(OIP_NotifyCall), this.Handle_OIP_NotifyCall);
            // Keep-alives are registered like notifications but are answered on the wire instead
            // of being raised as an event.
            this.RegisterMessageDelegate(typeof(OIP_KeepAlive), this.Handle_OIP_KeepAlive);
            this.RegisterMessageDelegate(typeof(OIP_NotifyAlarm), this.Handle_OIP_NotifyAlarm);
            this.RegisterMessageDelegate(typeof(OIP_NotifyUnitCount), this.Handle_OIP_NotifyUnitCount);
            this.RegisterMessageDelegate(typeof(OIP_NotifyDiagEvent), this.Handle_OIP_NotifyDiagEvent);
            this.RegisterMessageDelegate(typeof(OIP_NotifyVirtualControlInputState), this.Handle_OIP_NotifyVirtualControlInputState);
        }


        /// <param name="hostnameOrIP">The hostnameOrIP<see cref="string"/></param>
        /// <param name="username">The username<see cref="string"/></param>
        /// <param name="password">The password<see cref="string"/></param>
        /// <param name="secure">The secure<see cref="bool"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode Connect(string hostnameOrIP, string username, string password, bool secure = true)
        {
            // The result starts as OIERROR_UNABLE_TO_MAKE_CONNECTION. Any exception from DNS
            // lookup, socket connect or the TLS handshake lands in the catch below and returns
            // that code. The username must be non-empty, but the password only has to be non-null,
            // so an empty password is sent to the server as it is.
            TOIErrorCode ret = TOIErrorCode.OIERROR_UNABLE_TO_MAKE_CONNECTION;
            if (string.IsNullOrEmpty(hostnameOrIP) || string.IsNullOrEmpty(username) || password == null)
            {
                // invalid parameters
                ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
            }
            else if (this.IsConnected)
            {
                // The existing session is left as it is; the caller has to Disconnect before
                // connecting again.
                ret = TOIErrorCode.OIERROR_ALREADY_LOGGED_IN;
            }
            else
            {
                try
                {
                    // Held false through the whole attempt and set true only after a successful
                    // login, so a failed or interrupted connect leaves it false.
                    this.CanSendConnectionLost = false;
                    // The flag alone picks the port. true selects GOBIPORT_SECURE and wraps the
                    // stream in TLS below; false selects GOBIPORT_NONSECURE and sends every
                    // message, including the login password, without encryption.
                    int portNumber = secure ? GOBIPORT_SECURE : GOBIPORT_NONSECURE;
                    // Only the first address returned by DNS is tried. If a name resolves to
                    // several addresses and the first is unreachable, Connect fails instead of
                    // moving on. An IP literal resolves to itself. The socket's address family
                    // follows the chosen address, so IPv4 and IPv6 endpoints both work.
                    IPEndPoint endPoint = new IPEndPoint(Dns.GetHostAddresses(hostnameOrIP)[0], portNumber);
                    Socket sock = new Socket(endPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    sock.Connect(endPoint);
                    // ownsSocket is true, so disposing this stream, or the SslStream that wraps
                    // it, also closes the socket.
                    NetworkStream netStream = new NetworkStream(sock, true);
                    if (secure)
                    {
                        // leaveInnerStreamOpen is false, so disposing the SslStream also disposes
                        // netStream and, through it, the socket.
                        SslStream sslStream = new SslStream(netStream, false);
                        // The handshake is limited to TLS 1.2, offers no client certificate and
                        // skips the revocation check. The hostname argument is the name the server
                        // certificate must match, so connecting by IP needs a certificate that
                        // names that IP. No validation callback was given, so a certificate that
                        // fails the default checks makes this call throw, and the catch returns
                        // OIERROR_UNABLE_TO_MAKE_CONNECTION.
                        sslStream.AuthenticateAsClient(hostnameOrIP, new X509CertificateCollection(), SslProtocols.Tls12, false);
                        // Initialize receives the outer TLS stream rather than netStream, so the
                        // login and every later message travel encrypted.
                        this.Initialize(sslStream);
                    }
                    else
                    {
                        // The plain NetworkStream is used directly, so traffic on this path is
                        // unencrypted.
                        this.Initialize(netStream);
                    }

                    // From here on the transport is up, and a failure means the login did not
                    // succeed. Any reply whose error is not ERROR_OK keeps
                    // OIERROR_BAD_CREDENTIALS, whatever OI_ERROR it carried. An exception thrown
                    // after this line also returns this code, because the catch does not overwrite
                    // ret.
                    ret = TOIErrorCode.OIERROR_BAD_CREDENTIALS;
                    // SendMessageAndWait returns null when no reply arrives, and that case is
                    // reported separately below.
                    OpenInterfaceResponseMessage response = this.SendMessageAndWait(new OIP_Login(username, password));
                    if (response != null)
                    {
                        // check code
                        if (response.ErrorCode == OI_ERROR.ERROR_OK)
                        {
                            ret = TOIErrorCode.OIERROR_OK;
                            // This is the only path that enables CanSendConnectionLost, and it
                            // runs only once the server has confirmed the login.
                            this.CanSendConnectionLost = true;
                        }
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }

                    // do we still have an error?
                    if (ret != TOIErrorCode.OIERROR_OK)
                    {
                        // Any result other than OK calls Terminate on the connection just opened
                        // before the error is returned. Later calls then see it as closed instead
                        // of using an unauthenticated session.
                        this.Terminate();
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, through the static ErrorLogging event,
                    // and it is lost if nothing subscribes. The caller receives whatever code ret
                    // held when the exception was thrown.
                    LogError(string.Format("Connection failed: {0}", e.Message));
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode Disconnect()
        {
            // When no connection exists this returns OIERROR_NO_CONNECTION and does nothing, so
            // calling Disconnect twice gives OK and then NO_CONNECTION.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                this.Terminate();
                ret = TOIErrorCode.OIERROR_OK;
            }

            return ret;
        }

        /// <param name="release">The release<see cref="string"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetNcoVersion(out string release)
        {
            // release starts empty and stays empty on every failure path. The type pattern treats
            // a missing reply and a reply of some other type the same way: both give
            // OIERROR_NO_RESPONSE_RECEIVED.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            release = string.Empty;
            if (this.IsConnected)
            {
                ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                if (this.SendMessageAndWait(new OIP_GetNcoVersion()) is OIP_ResponseGetNcoVersion response)
                {
                    // The release string is kept even when the reply's error code is not OK, so
                    // callers should check the returned code before relying on it.
                    release = response.Release;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="major">The major<see cref="int"/></param>
        /// <param name="minor">The minor<see cref="int"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetProtocolVersion(out int major, out int minor)
        {
            // major and minor stay 0 unless a typed reply arrives whose version string has exactly
            // two dot-separated parts.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            major = 0;
            minor = 0;
            if (this.IsConnected)
            {
                ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                if (this.SendMessageAndWait(new OIP_GetProtocolVersion()) is OIP_ResponseGetProtocolVersion response)
                {
                    // The split does no trimming. "1.4" gives ["1","4"], so major is 1 and minor
                    // is 4. "1.4.2" gives three parts, skips the block below, leaves ret at
                    // OIERROR_INTERNAL_ERROR and leaves both outputs at 0.
                    string[] versionSplit = response.Version.Split(".");

                    // check if the version consists of 2 parts
                    if (versionSplit.Length == 2)
                    {
                        // The || short-circuits, so if the major part fails to parse the minor
                        // part is never parsed and keeps its earlier 0; TryParse itself sets major
                        // to 0 on failure. Invariant formatting makes the parse independent of the
                        // machine's locale. NumberStyles.Integer accepts surrounding whitespace
                        // and a leading sign, so " 2.+5" parses as 2 and 5.
                        if (!int.TryParse(versionSplit[0], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out major) ||
                            !int.TryParse(versionSplit[1], NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out minor))
                        {
                            LogError(string.Format(CultureInfo.InvariantCulture, "Failed to convert version string {0}.{1}", versionSplit[0], versionSplit[1]));
                        }

                        // A parse failure is only logged, and the code still comes from the reply.
                        // For example, "x.4" can return OK with major 0 and minor 0.
                        ret = TranslateErrorCode(response.ErrorCode);
                    }
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="routing">The routing<see cref="List{string}"/></param>
        /// <param name="priority">The priority<see cref="uint"/></param>
        /// <param name="outputHandling">The outputHandling<see cref="TOICallOutputHandling"/></param>
        /// <param name="stackingMode">The stackingMode<see cref="TOICallStackingMode"/></param>
        /// <param name="stackingTimeout">The stackingTimeout<see cref="uint"/></param>
        /// <param name="startchime">The startchime<see cref="string"/></param>
        /// <param name="endchime">The endchime<see cref="string"/></param>
        /// <param name="livespeech">The livespeech<see cref="bool"/></param>
        /// <param name="audioinput">The audioinput<see cref="string"/></param>
        /// <param name="messages">The messages<see cref="List{string}"/></param>
        /// <param name="repeat">The repeat<see cref="uint"/></param>
        /// <param name="callTiming">The callTiming<see cref="TOICallTiming"/></param>
        /// <param name="preMonitorDest">The preMonitorDest<see cref="string"/></param>
        /// <param name="liveSpeechAttenuation">The liveSpeechAttenuation<see cref="uint"/></param>
        /// <param name="startChimeAttenuation">The startChimeAttenuation<see cref="uint"/></param>
        /// <param name="endChimeAttenuation">The endChimeAttenuation<see cref="uint"/></param>
        /// <param name="messageAttenuation">The messageAttenuation<see cref="uint"/></param>
        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode CreateCallEx2(
            List<string> routing,
            uint priority,
            TOICallOutputHandling outputHandling,
            TOICallStackingMode stackingMode,
            uint stackingTimeout,
            string startchime,
            string endchime,
            bool livespeech,
            string audioinput,
            List<string> messages,
            uint repeat,
            TOICallTiming callTiming,
            string preMonitorDest,
            uint liveSpeechAttenuation,
            uint startChimeAttenuation,
            uint endChimeAttenuation,
            uint messageAttenuation,
            out uint callId)
        {
            // callId starts at uint.MaxValue, the value that StartCreatedCall, StopCall,
            // AbortCall, AddToCall and RemoveFromCall refuse locally. Any failure here therefore
            // hands back an id those methods reject without a round trip.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            callId = uint.MaxValue;
            if (this.IsConnected)
            {
                // Only one output handling value and one call timing value are accepted; any other
                // value is refused here without contacting the server. Null lists and null strings
                // are refused, but empty ones pass: an empty routing list becomes an empty string,
                // and empty chime or audio input names are sent unchanged.
                if (routing == null || startchime == null || endchime == null || audioinput == null || messages == null || preMonitorDest == null || outputHandling != TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS || callTiming != TOICallTiming.OI_CALL_TIMING_NOW_END_OF_PLANNED)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                    // Both lists are flattened into comma-joined strings with no escaping, so
                    // ["Hall","Lobby"] becomes "Hall,Lobby". The message constructor takes
                    // outputHandling, stackingMode and stackingTimeout after repeat, which is a
                    // different order from this method's parameters. Keep that in mind when adding
                    // an argument.
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_CreateCallEx2(string.Join(",", routing.ToArray()), priority, startchime, endchime, livespeech, audioinput, string.Join(",", messages.ToArray()), repeat, outputHandling, stackingMode, stackingTimeout, callTiming, preMonitorDest, liveSpeechAttenuation, startChimeAttenuation, endChimeAttenuation, messageAttenuation));
                    if (responseMessage != null)
                    {
                        // A non-null reply of any other type leaves ret at OIERROR_INTERNAL_ERROR
                        // and callId at uint.MaxValue. Only a null reply is reported as
                        // OIERROR_NO_RESPONSE_RECEIVED.
                        if (responseMessage is OIP_ResponseCallId response)
                        {
                            // The id is copied even when the reply's error code is not OK, so
                            // callers need both the returned code and the id.
                            callId = response.CallId;
                            ret = TranslateErrorCode(response.ErrorCode);
                        }
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="routing">The routing<see cref="List{string}"/></param>
        /// <param name="priority">The priority<see cref="uint"/></param>
        /// <param name="outputHandling">The outputHandling<see cref="TOICallOutputHandling"/></param>
        /// <param name="stackingMode">The stackingMode<see cref="TOICallStackingMode"/></param>
        /// <param name="stackingTimeout">The stackingTimeout<see cref="uint"/></param>
        /// <param name="startchime">The startchime<see cref="string"/></param>
        /// <param name="endchime">The endchime<see cref="string"/></param>
        /// <param name="livespeech">The livespeech<see cref="bool"/></param>
        /// <param name="audioinput">The audioinput<see cref="string"/></param>
        /// <param name="messages">The messages<see cref="List{string}"/></param>
        /// <param name="repeat">The repeat<see cref="uint"/></param>
        /// <param name="callTiming">The callTiming<see cref="TOICallTiming"/></param>
        /// <param name="preMonitorDest">The preMonitorDest<see cref="string"/></param>
        /// <param name="liveSpeechAttenuation">The liveSpeechAttenuation<see cref="uint"/></param>
        /// <param name="startChimeAttenuation">The startChimeAttenuation<see cref="uint"/></param>
        /// <param name="endChimeAttenuation">The endChimeAttenuation<see cref="uint"/></param>
        /// <param name="messageAttenuation">The messageAttenuation<see cref="uint"/></param>
        /// <param name="restartCall">The restartCall<see cref="bool"/></param>
        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode CreateCallEx3(
            List<string> routing,
            uint priority,
            TOICallOutputHandling outputHandling,
            TOICallStackingMode stackingMode,
            uint stackingTimeout,
            string startchime,
            string endchime,
            bool livespeech,
            string audioinput,
            List<string> messages,
            uint repeat,
            TOICallTiming callTiming,
            string preMonitorDest,
            uint liveSpeechAttenuation,
            uint startChimeAttenuation,
            uint endChimeAttenuation,
            uint messageAttenuation,
            bool restartCall,
            out uint callId)
        {
            // Validation, list flattening and reply handling are the same as in CreateCallEx2. The
            // one difference is restartCall, which is passed as the last constructor argument of
            // OIP_CreateCallEx3.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            callId = uint.MaxValue;
            if (this.IsConnected)
            {
                if (routing == null || startchime == null || endchime == null || audioinput == null || messages == null || preMonitorDest == null || outputHandling != TOICallOutputHandling.OI_OUTPUT_HANDLING_SYNCHRONOUS || callTiming != TOICallTiming.OI_CALL_TIMING_NOW_END_OF_PLANNED)
                {
                    // invalid parameters
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                    // Constructor argument order matches the CreateCallEx2 request, with
                    // restartCall appended at the end.
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_CreateCallEx3(string.Join(",", routing.ToArray()), priority, startchime, endchime, livespeech, audioinput, string.Join(",", messages.ToArray()), repeat, outputHandling, stackingMode, stackingTimeout, callTiming, preMonitorDest, liveSpeechAttenuation, startChimeAttenuation, endChimeAttenuation, messageAttenuation, restartCall));
                    if (responseMessage != null)
                    {
                        if (responseMessage is OIP_ResponseCallId response)
                        {
                            callId = response.CallId;
                            ret = TranslateErrorCode(response.ErrorCode);
                        }
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode StartCreatedCall(uint callId)
        {
            // Takes an id produced by CreateCallEx2 or CreateCallEx3. uint.MaxValue, the value
            // those methods return on failure, is refused locally. Any other id goes to the
            // server, and the server's answer, such as ERROR_CALL_NO_LONGER_EXISTS, comes back
            // through TranslateErrorCode.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (callId == uint.MaxValue)
                {
                    // invalid parameters
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_StartCreatedCall(callId));
                    if (responseMessage != null)
                    {
                        // Unlike the typed getters, this accepts any non-null reply and reads only
                        // its ErrorCode.
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode StopCall(uint callId)
        {
            // The guard and reply handling match StartCreatedCall; only the request type differs.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (callId == uint.MaxValue)
                {
                    // invalid parameters
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_StopCall(callId));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AbortCall(uint callId)
        {
            // The guard and reply handling match StartCreatedCall, with OIP_AbortCall as the
            // request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (callId == uint.MaxValue)
                {
                    // invalid parameters
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AbortCall(callId));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode CancelAll()
        {
            // There are no arguments and no local validation; only the connection is checked
            // before the request goes out.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_CancelAll());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode CancelLast()
        {
            // Works the same way as CancelAll, with OIP_CancelLast as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_CancelLast());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AddToCall(uint callId, List<string> resources)
        {
            // Needs a real call id and at least one resource. ["Zone3"] is sent as "Zone3" and
            // ["Zone3","Zone4"] as "Zone3,Zone4"; entries are not trimmed or checked for embedded
            // commas.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (callId == uint.MaxValue || resources == null || resources.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AddToCall(callId, string.Join(",", resources.ToArray())));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="callId">The callId<see cref="uint"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode RemoveFromCall(uint callId, List<string> resources)
        {
            // The guards and joining rule match AddToCall, with OIP_RemoveFromCall as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (callId == uint.MaxValue || resources == null || resources.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_RemoveFromCall(callId, string.Join(",", resources.ToArray())));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="faultname">The faultname<see cref="string"/></param>
        /// <param name="eventId">The eventId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ReportFault(string faultname, out uint eventId)
        {
            // eventId stays uint.MaxValue unless an OIP_ResponseReportFault reply arrives.
            // faultname goes into the request as given, with no local check for null or empty.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;

            eventId = uint.MaxValue;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_ReportFault(faultname)) is OIP_ResponseReportFault response)
                {
                    // The event id is copied even when the reply carries an error, so callers
                    // should check the returned code before keeping the id.
                    eventId = response.EventId;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="eventid">The eventid<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ResolveFault(uint eventid)
        {
            // eventid has no local check, so even uint.MaxValue, which ReportFault returns on
            // failure, is sent to the server. The call-id methods, by contrast, refuse that value
            // locally.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ResolveFault(eventid));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="eventid">The eventid<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AckFault(uint eventid)
        {
            // Works like ResolveFault: no local check on eventid, and any non-null reply's
            // ErrorCode is translated.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AckFault(eventid));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="eventid">The eventid<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ResetFault(uint eventid)
        {
            // Works like ResolveFault, with OIP_ResetFault as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ResetFault(eventid));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AckAllFaults()
        {
            // There are no arguments and no local validation; it sends OIP_AckAllFaults once the
            // connection check passes.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AckAllFaults());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ResetAllFaults()
        {
            // There are no arguments and no local validation; it sends OIP_ResetAllFaults once the
            // connection check passes.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ResetAllFaults());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AckEvacAlarm()
        {
            // Only the connection is checked before OIP_AckEvacAlarm is sent.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AckEvacAlarm());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="bAbortEvacCalls">The bAbortEvacCalls<see cref="bool"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ResetEvacAlarmEx(bool bAbortEvacCalls)
        {
            // bAbortEvacCalls is forwarded unchanged as the only field of OIP_ResetEvacAlarmEx.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ResetEvacAlarmEx(bAbortEvacCalls));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AckFaultAlarm()
        {
            // Sends OIP_AckAllFaults, the same request AckAllFaults sends, so the two methods
            // produce identical traffic and return codes.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AckAllFaults());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ResetFaultAlarm()
        {
            // Sends OIP_ResetAllFaults, the same request ResetAllFaults sends, so the two methods
            // produce identical traffic and return codes.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ResetAllFaults());
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetAudioInputNames(out List<string> names)
        {
            // Overload resolution on the out type picks the private string version, which does the
            // exchange; this wrapper only splits the result. "Mic1,Mic2" gives two entries. An
            // empty string or a failed call gives an empty list, whereas a plain Split would give
            // [""]. Entries are not trimmed, so "Mic1, Mic2" keeps the leading space on the second
            // entry.
            TOIErrorCode ret = this.GetAudioInputNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetBgmChannelNames(out List<string> names)
        {
            // Uses the same split rule as GetAudioInputNames. names is never null on return,
            // whatever code comes back.
            TOIErrorCode ret = this.GetBgmChannelNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetChimeNames(out List<string> names)
        {
            // Uses the same split rule as GetAudioInputNames, applied to the chime name string.
            TOIErrorCode ret = this.GetChimeNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetMessageNames(out List<string> names)
        {
            // Uses the same split rule as GetAudioInputNames, applied to the message name string.
            TOIErrorCode ret = this.GetMessageNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetZoneGroupNames(out List<string> names)
        {
            // Uses the same split rule as GetAudioInputNames, applied to the zone group name
            // string.
            TOIErrorCode ret = this.GetZoneGroupNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="sZoneGroupName">The sZoneGroupName<see cref="string"/></param>
        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetZoneNames(string sZoneGroupName, out List<string> names)
        {
            // A null or empty group name is passed to the private overload, which then asks for
            // every zone instead of one group's zones. The result is split with the same rule as
            // the other name getters.
            TOIErrorCode ret = this.GetZoneNames(sZoneGroupName, out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="configId">The configId<see cref="uint"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetConfigId(out uint configId)
        {
            // configId stays uint.MaxValue unless an OIP_ResponseGetConfigId reply arrives. A
            // reply of another type counts as no reply.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            configId = uint.MaxValue;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetConfigId()) is OIP_ResponseGetConfigId response)
                {
                    configId = response.ConfigurationId;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionResources(
            bool bSub,
            List<string> resources)
        {
            // Null or empty resource lists are refused locally; otherwise the list is comma-joined
            // and bSub is forwarded as given. The message constructor takes the resource string
            // first and the flag second, the reverse of this method's parameter order.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (resources == null || resources.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionResources(string.Join(",", resources.ToArray()), bSub));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionResourcesFaultState(
            bool bSub,
            List<string> resources)
        {
            // Same guard, joining and argument order as SetSubscriptionResources, with
            // OIP_SetSubscriptionResourceFaultState as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (resources == null || resources.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionResourceFaultState(string.Join(",", resources.ToArray()), bSub));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionBgmVolume(
            bool bSub,
            List<string> resources)
        {
            // Same guard, joining and argument order as SetSubscriptionResources, with
            // OIP_SetSubscriptionBgmVolume as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (resources == null || resources.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionBgmVolume(string.Join(",", resources.ToArray()), bSub));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <param name="channel">The channel<see cref="string"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionBgmRouting(
            bool bSub,
            string channel)
        {
            // Takes a single channel name rather than a list. Null or empty is refused locally,
            // and any other string goes out without a split or join.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (string.IsNullOrEmpty(channel))
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionBgmRouting(channel, bSub));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="bSubscribe">The bSubscribe<see cref="bool"/></param>
        /// <param name="eventGroup">The eventGroup<see cref="TOIDiagEventGroup"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionEvents(
            bool bSubscribe,
            TOIDiagEventGroup eventGroup)
        {
            // There is no local validation; the event group value and the flag go into the request
            // as given, with the group first.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionEvents(eventGroup, bSubscribe));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="alarmType">The alarmType<see cref="TOIAlarmType"/></param>
        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionAlarm(
            TOIAlarmType alarmType,
            bool bSub)
        {
            // There is no local validation; the alarm type and the flag are forwarded in the same
            // order as this method's parameters.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionAlarm(alarmType, bSub));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="bSub">The bSub<see cref="bool"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionUnitCount(
            bool bSub)
        {
            // The only argument is the flag, so this method has no local validation.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionUnitCount(bSub));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode IncrementBgmVolume(List<string> resources)
        {
            // Unlike the subscription methods, resources is not checked. An empty list goes out as
            // an empty string. A null list throws from ToArray before anything is sent, and that
            // exception reaches the caller because nothing here catches it.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_IncrementBgmVolume(string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode DecrementBgmVolume(List<string> resources)
        {
            // The resource handling matches IncrementBgmVolume, with OIP_DecrementBgmVolume as the
            // request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_DecrementBgmVolume(string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channelName">The channelName<see cref="string"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode IncrementBgmChannelVolume(string channelName)
        {
            // The channel name is forwarded with no null or empty check.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_IncrementBgmChannelVolume(channelName));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channelName">The channelName<see cref="string"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode DecrementBgmChannelVolume(string channelName)
        {
            // The channel name is forwarded with no null or empty check, as in
            // IncrementBgmChannelVolume.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_DecrementBgmChannelVolume(channelName));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="volume">The volume<see cref="int"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetBgmVolume(
            int volume,
            List<string> resources)
        {
            // volume is a signed int passed on with no range check. resources is handled as in
            // IncrementBgmVolume: empty becomes an empty string and null throws.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetBgmVolume(volume, string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channel">The channel<see cref="string"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode AddBgmRouting(string channel, List<string> resources)
        {
            // Neither channel nor resources is checked locally. The list is comma-joined, and a
            // null list throws before sending.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_AddBgmRouting(channel, string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channel">The channel<see cref="string"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode RemoveBgmRouting(string channel, List<string> resources)
        {
            // Same argument handling as AddBgmRouting, with OIP_RemoveBgmRouting as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_RemoveBgmRouting(channel, string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channel">The channel<see cref="string"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ToggleBgmRouting(string channel, List<string> resources)
        {
            // Same argument handling as AddBgmRouting, with OIP_ToggleBgmRouting as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ToggleBgmRouting(channel, string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="channel">The channel<see cref="string"/></param>
        /// <param name="resources">The resources<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetBgmRouting(string channel, List<string> resources)
        {
            // Same argument handling as AddBgmRouting, with OIP_SetBgmRouting as the request.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetBgmRouting(channel, string.Join(",", resources.ToArray())));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="virtualControlInput">The virtualControlInput<see cref="string"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode ActivateVirtualControlInput(string virtualControlInput)
        {
            // The input name is forwarded with no local check.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_ActivateVirtualControlInput(virtualControlInput));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="virtualControlInput">The virtualControlInput<see cref="string"/></param>
        /// <param name="deactivationType">The deactivationType<see cref="TOIVirtualControlInputDeactivation"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode DeactivateVirtualControlInput(string virtualControlInput, TOIVirtualControlInputDeactivation deactivationType)
        {
            // The input name and the deactivation type are forwarded as given, with no local
            // check.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_DeactivateVirtualControlInput(virtualControlInput, deactivationType));
                if (responseMessage != null)
                {
                    ret = TranslateErrorCode(responseMessage.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <param name="bSubscription">The bSubscription<see cref="bool"/></param>
        /// <param name="virtualControlInputs">The virtualControlInputs<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode SetSubscriptionVirtualControlInputs(bool bSubscription, List<string> virtualControlInputs)
        {
            // Null or empty lists are refused locally. Here the flag comes first in both this
            // method and the message constructor, unlike the other subscription methods.
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            if (this.IsConnected)
            {
                if (virtualControlInputs == null || virtualControlInputs.Count == 0)
                {
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    OpenInterfaceResponseMessage responseMessage = this.SendMessageAndWait(new OIP_SetSubscriptionVirtualControlInputs(bSubscription, string.Join(",", virtualControlInputs.ToArray())));
                    if (responseMessage != null)
                    {
                        ret = TranslateErrorCode(responseMessage.ErrorCode);
                    }
                    else
                    {
                        ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return ret;
        }

        /// <param name="names">The names<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetVirtualControlInputNames(out List<string> names)
        {
            // Uses the same split rule as GetAudioInputNames, applied to the virtual control input
            // names.
            TOIErrorCode ret = this.GetVirtualControlInputNames(out string namesStr);
            if (!string.IsNullOrEmpty(namesStr))
            {
                names = new List<string>(namesStr.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return ret;
        }

        /// <param name="units">The units<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetConfiguredUnits(out List<string> units)
        {
            // Uses the same split rule as the name getters; the private overload reads
            // OIP_ResponseUnits instead of OIP_ResponseNames.
            TOIErrorCode ret = this.GetConfiguredUnits(out string unitStr);
            if (!string.IsNullOrEmpty(unitStr))
            {
                units = new List<string>(unitStr.Split(','));
            }
            else
            {
                units = new List<string>();
            }

            return ret;
        }

        /// <param name="units">The units<see cref="List{string}"/></param>
        /// <returns>The <see cref="TOIErrorCode"/></returns>
        public TOIErrorCode GetConnectedUnits(out List<string> units)
        {
            // Uses the same split rule as GetConfiguredUnits, for the connected units instead.
            TOIErrorCode ret = this.GetConnectedUnits(out string unitStr);
            if (!string.IsNullOrEmpty(unitStr))
            {
                units = new List<string>(unitStr.Split(','));
            }
            else
            {
                units = new List<string>();
            }

            return ret;
        }

        /// <param name="message">The message<see cref="string"/></param>
        public static void LogError(string message) => ErrorLogging?.Invoke(null, new OIErrorLoggingEventArgs(message));

        /// <summary>
        /// names starts as string.Empty, so the public wrapper builds an empty list on every
        /// failure path. A reply that is not OIP_ResponseNames counts as no reply.
        /// </summary>
        private TOIErrorCode GetAudioInputNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetAudioInputNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same exchange pattern as the private GetAudioInputNames, with OIP_GetBgmChannelNames as
        /// the request.
        /// </summary>
        private TOIErrorCode GetBgmChannelNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetBgmChannelNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same exchange pattern as the private GetAudioInputNames, with OIP_GetChimeNames as the
        /// request.
        /// </summary>
        private TOIErrorCode GetChimeNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetChimeNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same exchange pattern as the private GetAudioInputNames, with OIP_GetMessageNames as the
        /// request.
        /// </summary>
        private TOIErrorCode GetMessageNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetMessageNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same exchange pattern as the private GetAudioInputNames, with OIP_GetZoneGroupNames as
        /// the request.
        /// </summary>
        private TOIErrorCode GetZoneGroupNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetZoneGroupNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        private TOIErrorCode GetZoneNames(string sZoneGroupName, out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                // Declared outside the branches so that one type check below serves both forms of
                // the request.
                OpenInterfaceResponseMessage responseMessage = null;
                if (string.IsNullOrEmpty(sZoneGroupName))
                {
                    // Gets all zone and their related zone groups
                    responseMessage = this.SendMessageAndWait(new OIP_GetZoneNames());
                }
                else
                {
                    // Gets all zones that a related to the specific zone group
                    responseMessage = this.SendMessageAndWait(new OIP_GetZoneNames(sZoneGroupName));
                }

                if (responseMessage is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same exchange pattern as the private GetAudioInputNames, with
        /// OIP_GetVirtualControlInputNames as the request.
        /// </summary>
        private TOIErrorCode GetVirtualControlInputNames(out string names)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            names = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetVirtualControlInputNames()) is OIP_ResponseNames response)
                {
                    names = response.Names;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// The reply type here is OIP_ResponseUnits, and its Units string is read, so a names-style
        /// reply is treated as no reply.
        /// </summary>
        private TOIErrorCode GetConfiguredUnits(out string units)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            units = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetConfiguredUnits()) is OIP_ResponseUnits response)
                {
                    units = response.Units;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as GetConfiguredUnits, with OIP_GetConnectedUnits as the request.
        /// </summary>
        private TOIErrorCode GetConnectedUnits(out string units)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_NO_CONNECTION;
            units = string.Empty;
            if (this.IsConnected)
            {
                if (this.SendMessageAndWait(new OIP_GetConnectedUnits()) is OIP_ResponseUnits response)
                {
                    units = response.Units;
                    ret = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    ret = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps the server's OI_ERROR onto the client's TOIErrorCode. Six protocol-level errors
        /// collapse into OIERROR_INTERNAL_ERROR. Any value not listed in the switch also returns
        /// OIERROR_INTERNAL_ERROR, because ret starts with that value.
        /// </summary>
        private static TOIErrorCode TranslateErrorCode(OI_ERROR ncoError)
        {
            TOIErrorCode ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;

            switch (ncoError)
            {
                case OI_ERROR.ERROR_INTERNAL:
                case OI_ERROR.ERROR_INVALID_MESSAGE_LENGTH:
                case OI_ERROR.ERROR_UNEXPECTED_COMMAND_TYPE:
                case OI_ERROR.ERROR_TOO_MUCH_UNMARSHAL_DATA:
                case OI_ERROR.ERROR_INVALID_MESSAGETYPE:
                case OI_ERROR.ERROR_STRING_TOO_LONG:
                    ret = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                    break;
                case OI_ERROR.ERROR_UNEXPECTED_END:
                    ret = TOIErrorCode.OIERROR_PROTOCOL_ERROR_UNEXPECTED_END;
                    break;
                case OI_ERROR.ERROR_INVALID_PARAMETERS:
                    ret = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                    break;
                // A server rejection that requires logging in first reaches callers as
                // OIERROR_NOT_REGISTERED.
                case OI_ERROR.ERROR_MUST_LOGIN_FIRST:
                    ret = TOIErrorCode.OIERROR_NOT_REGISTERED;
                    break;
                case OI_ERROR.ERROR_CALL_NO_LONGER_EXISTS:
                    ret = TOIErrorCode.OIERROR_CALL_NO_LONGER_EXISTS;
                    break;
                // This is the only mapping to OIERROR_OK, so every other server code turns into
                // some error for the caller.
                case OI_ERROR.ERROR_OK:
                    ret = TOIErrorCode.OIERROR_OK;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Returns without doing anything when no handler is attached or when msg is not the
        /// expected type. Resources is split on commas with no empty check, unlike the name
        /// getters. "" arrives as a one-element list holding an empty string, and "Z1,Z2" arrives
        /// as two entries.
        /// </summary>
        private void Handle_OIP_NotifyResources(OpenInterfaceMessage msg)
        {
            if (this.ResourceStateChanged != null && msg is OIP_NotifyResources rscState)
            {
                this.ResourceStateChanged.Invoke(this, new OIResourceStateEventArgs(new List<string>(rscState.Resources.Split(",")), rscState.CallId, rscState.Priority, rscState.State));
            }
        }

        /// <summary>
        /// Uses the same guard and split rule as Handle_OIP_NotifyResources; one fault state
        /// accompanies the whole list.
        /// </summary>
        private void Handle_OIP_NotifyResourceFaultStates(OpenInterfaceMessage msg)
        {
            if (this.ResourceFaultStateChanged != null && msg is OIP_NotifyResourceFaultState rscFaultState)
            {
                this.ResourceFaultStateChanged.Invoke(this, new OIResourceFaultStateEventArgs(new List<string>(rscFaultState.Resources.Split(",")), rscFaultState.ResourceFaultState));
            }
        }

        /// <summary>
        /// Only Routing is split; Channel and Added are passed through unchanged.
        /// </summary>
        private void Handle_OIP_NotifyBgmRouting(OpenInterfaceMessage msg)
        {
            if (this.BgmRoutingChanged != null && msg is OIP_NotifyBgmRouting bgmRouting)
            {
                this.BgmRoutingChanged.Invoke(this, new OIBgmRoutingChangedEventArgs(bgmRouting.Channel, new List<string>(bgmRouting.Routing.Split(",")), bgmRouting.Added));
            }
        }

        /// <summary>
        /// Zone and Volume are passed through unchanged; nothing is split here.
        /// </summary>
        private void Handle_OIP_NotifyBgmVolume(OpenInterfaceMessage msg)
        {
            if (this.BgmVolumeChanged != null && msg is OIP_NotifyBgmVolume bgmVol)
            {
                this.BgmVolumeChanged.Invoke(this, new OIBgmVolumeChangedEventArgs(bgmVol.Zone, bgmVol.Volume));
            }
        }

        /// <summary>
        /// The call id and state are passed straight through, so subscribers receive the server's
        /// call id exactly as sent.
        /// </summary>
        private void Handle_OIP_NotifyCall(OpenInterfaceMessage msg)
        {
            if (this.CallStateChanged != null && msg is OIP_NotifyCall call)
            {
                this.CallStateChanged.Invoke(this, new OICallStateChangedEventArgs(call.CallId, call.CallState));
            }
        }

        /// <summary>
        /// The incoming message's content is not read. The reply is a new OIP_KeepAlive sent with
        /// SendMessage rather than SendMessageAndWait, so the handler does not block waiting for an
        /// answer.
        /// </summary>
        private void Handle_OIP_KeepAlive(OpenInterfaceMessage msg)
        {
            // echo back
            this.SendMessage(new OIP_KeepAlive());
        }

        /// <summary>
        /// Alarm type and state are passed through unchanged when a subscriber exists.
        /// </summary>
        private void Handle_OIP_NotifyAlarm(OpenInterfaceMessage msg)
        {
            if (this.AlarmUpdate != null &&
                msg is OIP_NotifyAlarm alarmUpdate)
            {
                this.AlarmUpdate.Invoke(this, new OIAlarmStateChangedEventArgs(alarmUpdate.AlarmType, alarmUpdate.AlarmState));
            }
        }

        /// <summary>
        /// The unit count is passed through unchanged when a subscriber exists.
        /// </summary>
        private void Handle_OIP_NotifyUnitCount(OpenInterfaceMessage msg)
        {
            if (this.UnitCountChanged != null &&
                msg is OIP_NotifyUnitCount unitCount)
            {
                this.UnitCountChanged.Invoke(this, new OIUnitCountChangedEventArgs(unitCount.UnitCount));
            }
        }

        /// <summary>
        /// The action and diagnostic event object are passed through unchanged when a subscriber
        /// exists.
        /// </summary>
        private void Handle_OIP_NotifyDiagEvent(OpenInterfaceMessage msg)
        {
            if (this.DiagEventNotification != null &&
                msg is OIP_NotifyDiagEvent diagEvent)
            {
                this.DiagEventNotification.Invoke(this, new OIDiagEventEventArgs(diagEvent.Action, diagEvent.DiagEvent));
            }
        }

        /// <summary>
        /// VirtualControlInputs is handed over as the raw string, not split into a list as resource
        /// names are in the other handlers.
        /// </summary>
        private void Handle_OIP_NotifyVirtualControlInputState(OpenInterfaceMessage msg)
        {
            if (this.VirtualControlInputStateChanged != null &&
                msg is OIP_NotifyVirtualControlInputState virtualControlInputState)
            {
                this.VirtualControlInputStateChanged.Invoke(this, new OIVirtualControlInputStateChangedEventArgs(virtualControlInputState.VirtualControlInputs, virtualControlInputState.VirtualControlInputState));
            }
        }
    }
}
