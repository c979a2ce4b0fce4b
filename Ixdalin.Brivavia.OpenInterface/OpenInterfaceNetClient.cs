/*
 * Wraps a request–reply protocol over a TCP connection to a remote system and exposes it as typed
 * methods and events. Connect resolves the host, opens a socket on BRIVAVIAPORT, hands the socket
 * to the base connection and logs in. Every other request needs that login to have succeeded. Each
 * request method checks IsConnected, builds one message, blocks in SendMessageAndWait for the
 * reply, and maps the reply's OI_ERROR to a TOIErrorCode through TranslateErrorCode. Notifications
 * sent by the server are dispatched by the base class to handler delegates registered in the
 * constructor, and those handlers raise the public events. Lists go out as comma-joined strings,
 * and comma-separated strings that come back are split into lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Ixdalin.Brivavia.OpenInterface
{
    /// <summary>
    /// Errors are reported through the returned TOIErrorCode, not through exceptions, apart from
    /// what escapes from the base class. Out parameters are preset before any check (uint.MaxValue
    /// for ids, 0 for version parts, an empty list for names), so a caller reads a defined value on
    /// every failure path.
    /// </summary>
    public class OpenInterfaceNetClient : OpenInterfaceNetConnection
    {
        #region Event declarations

        /// <summary>
        /// Each of these events is raised by exactly one Handle_ method in the callback region, and
        /// only after that handler's cast to the expected message type succeeds. The ?.Invoke calls
        /// mean a notification with no subscriber is dropped without error.
        /// </summary>
        public event EventHandler<OICallStateChangedEventArgs> CallStateChanged;
        public event EventHandler<OIResourceStateEventArgs> ResourceStateChanged;
        public event EventHandler<OIResourceFaultStateEventArgs> ResourceFaultStateChanged;
        public event EventHandler<OIBGMRoutingChangedEventArgs> BGMRoutingChanged;
        public event EventHandler<OIBGMVolumeChangedEventArgs> BGMVolumeChanged;
        /// <summary>
        /// Raised from OIP_NotifyAlarm with the alarm type and state taken unchanged from the
        /// message.
        /// </summary>
        public event EventHandler<OIAlarmStateChangedEventArgs> AlarmUpdate;
        public event EventHandler<OIUnitCountChangedEventArgs> UnitCountChanged;
        /// <summary>
        /// Raised from OIP_NotifyDiagEvent, passing the message's Action and DiagEvent through as
        /// they are.
        /// </summary>
        public event EventHandler<OIDiagEventEventArgs> DiagEventNotification;
        public event EventHandler<OIVirtualControlInputStateChangedEventArgs> VirtualControlInputStateChanged; 

        #endregion

        /// <summary>
        /// Registration happens here, before Connect ever calls base.Initialize. The delegate table
        /// is therefore complete before the base connection can receive anything on a socket. Each
        /// registration is keyed by the message's runtime type.
        /// </summary>
        public OpenInterfaceNetClient() : base () 
        { 
            // register a delegate for every command
            base.RegisterMessageDelegate(typeof(OIP_NotifyResources), Handle_OIP_NotifyResources);
            base.RegisterMessageDelegate(typeof(OIP_NotifyResourceFaultState), Handle_OIP_NotifyResourceFaultStates);
            base.RegisterMessageDelegate(typeof(OIP_NotifyBGMRouting), Handle_OIP_NotifyBgmRouting);
            base.RegisterMessageDelegate(typeof(OIP_NotifyBGMVolume), Handle_OIP_NotifyBgmVolume);
            base.RegisterMessageDelegate(typeof(OIP_NotifyCall), Handle_OIP_NotifyCall);
            // Keep-alive is the one registration with no public event; its handler only answers
            // the server.
            base.RegisterMessageDelegate(typeof(OIP_KeepAlive), Handle_OIP_KeepAlive);
            base.RegisterMessageDelegate(typeof(OIP_NotifyAlarm), Handle_OIP_NotifyAlarm);
            base.RegisterMessageDelegate(typeof(OIP_NotifyUnitCount), Handle_OIP_NotifyUnitCount);
            base.RegisterMessageDelegate(typeof(OIP_NotifyDiagEvent), Handle_OIP_NotifyDiagEvent);
            base.RegisterMessageDelegate(typeof(OIP_NotifyVirtualControlInputState), Handle_OIP_NotifyVirtualControlInputState);
        }

        #region Public Methods

        /// <summary>
        /// Returns a code rather than throwing for the cases handled here. With missing arguments
        /// it returns OIERROR_INVALID_PARAMETERS, and with an existing connection
        /// OIERROR_ALREADY_LOGGED_IN. A SocketException during resolve or connect leaves
        /// OIERROR_UNABLE_TO_MAKE_CONNECTION. A login reply with any code other than ERROR_OK gives
        /// OIERROR_BAD_CREDENTIALS, and no login reply at all gives OIERROR_NO_RESPONSE_RECEIVED.
        /// Only ERROR_OK gives OIERROR_OK.
        /// </summary>
        public TOIErrorCode Connect(string hostnameOrIP, string username, string password)
        {
            // This initial value is what survives when the socket steps below throw a
            // SocketException, because the catch block does not assign err.
            TOIErrorCode err = TOIErrorCode.OIERROR_UNABLE_TO_MAKE_CONNECTION;

            // The password may be an empty string; only null is refused. The host name and user
            // name must both be non-empty.
            if (string.IsNullOrEmpty(hostnameOrIP) || string.IsNullOrEmpty(username) || password == null)
            {
                err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
            }
            else if (IsConnected == true)
            {
                err = TOIErrorCode.OIERROR_ALREADY_LOGGED_IN;
            }
            else
            {
                try
                {
                    // Held false through the whole handshake and set true only after ERROR_OK. So
                    // the Terminate call for a failed login runs while it is still false.
                    CanSendConnectionLost = false;

                    // Only the first address returned by Dns.GetHostAddresses is tried. A literal
                    // IP string resolves to itself. The socket is created for that address's
                    // family, so an IPv4 or an IPv6 result both connect.
                    var end = new IPEndPoint(Dns.GetHostAddresses(hostnameOrIP)[0], BRIVAVIAPORT);
                    var newSocket = new Socket(end.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    newSocket.Connect(end);

                    // From here on the base connection owns the socket: SendMessageAndWait uses
                    // it, and Terminate below or in Disconnect shuts it down.
                    base.Initialize(newSocket);

                    // login operator
                    err = TOIErrorCode.OIERROR_BAD_CREDENTIALS;
                    // The login reply's error code is not passed through TranslateErrorCode. Any
                    // value other than ERROR_OK leaves the OIERROR_BAD_CREDENTIALS set just above,
                    // whatever the server actually reported.
                    var response = base.SendMessageAndWait(new OIP_Login(username, password));
                    if (response != null)
                    {
                        if (response.ErrorCode == OI_ERROR.ERROR_OK)
                        {
                            err = TOIErrorCode.OIERROR_OK;

                            // enable sending connection lost notifications
                            CanSendConnectionLost = true;
                        }
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }

                    // Tears the new connection down on a rejected login or a missing reply, so a
                    // failed Connect does not leave the socket open under the base class.
                    if (err != TOIErrorCode.OIERROR_OK)
                    {
                        // shut down connection
                        base.Terminate();
                    }
                }
                catch (SocketException)
                {
                }
            }

            return err;
        }

        /// <summary>
        /// Returns OIERROR_NO_CONNECTION when there is nothing to close, so calling it twice gives
        /// OK the first time and NO_CONNECTION the second.
        /// </summary>
        public TOIErrorCode Disconnect()
        {           
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (IsConnected == true)
            {
                base.Terminate();

                err = TOIErrorCode.OIERROR_OK;
            }

            return err;
        }

        /// <summary>
        /// Asks the server for its version string and splits it on dots. For example, "4.2.17"
        /// gives major 4, minor 2 and build 17, and the code comes from the reply. A reply of
        /// another type, or none, gives OIERROR_NO_RESPONSE_RECEIVED.
        /// </summary>
        public TOIErrorCode GetNcoVersion(out int major, out int minor, out int build)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            major = 0;
            minor = 0;
            build = 0;

            if (this.IsConnected == true)
            {
                err = TOIErrorCode.OIERROR_INTERNAL_ERROR;

                var response = base.SendMessageAndWait(new OIP_GetNcoVersion()) as OIP_ResponseGetNcoVersion;
                if (response != null)
                {
                    var versions = response.Version.Split('.');
                    if (versions.Length == 3)
                    {
                        // Parsing stops at the first part that fails, and the exception is
                        // swallowed. Parts parsed before it keep their values, and the rest stay
                        // 0. For example, "4.x.17" yields 4, 0, 0, and the result code is still
                        // translated from the reply, so it can be OIERROR_OK.
                        try
                        {
                            // The invariant culture makes parsing independent of the machine's
                            // regional settings.
                            major = int.Parse(versions[0], NumberFormatInfo.InvariantInfo);
                            minor = int.Parse(versions[1], NumberFormatInfo.InvariantInfo);
                            build = int.Parse(versions[2], NumberFormatInfo.InvariantInfo);
                        }
                        catch (ArgumentNullException)
                        {
                        }
                        catch (FormatException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }

                        err = TranslateErrorCode(response.ErrorCode);
                    }
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Builds one create-call request from all parameters. Only the reference parameters are
        /// checked for null; empty lists and empty strings are sent as they are. An empty routing
        /// list goes out as "". Note that OIP_CreateCallEx2 takes its arguments in a different
        /// order from this signature: routing, priority, chimes, live speech, input and messages
        /// come before outputHandling, stackingMode, stackingTimeout and callTiming. Keep that in
        /// mind when adding or reordering parameters.
        /// </summary>
        public TOIErrorCode CreateCall(List<string> routing, uint priority, TOICallOutputHandling outputHandling, TOICallStackingMode stackingMode, uint stackingTimeout, string startchime, string endchime, bool livespeech, string audioinput,
                List<string> messages, uint repeat, TOICallTiming callTiming, string preMonitorDest, uint liveSpeechAttenuation, uint startChimeAttenuation, uint endChimeAttenuation, uint messageAttenuation, out uint callId)
        {
            var err = TOIErrorCode.OIERROR_NO_CONNECTION;
            // uint.MaxValue marks "no call". StartCreatedCall, StopCall, AbortCall, AddToCall and
            // RemoveFromCall all reject it locally, so an id from a failed CreateCall can never
            // reach the server.
            callId = uint.MaxValue;

            if (this.IsConnected == true)
            {
                if (routing == null || startchime == null || endchime == null || audioinput == null || messages == null || preMonitorDest == null)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    // The routing and message lists are joined with commas. For example, routing
                    // ["Zone1", "Zone2"] becomes "Zone1,Zone2", and messages ["Msg1"] becomes
                    // "Msg1".
                    var response = base.SendMessageAndWait(new OIP_CreateCallEx2(string.Join(',', routing.ToArray()), priority,
                                                           startchime, endchime, livespeech, audioinput, string.Join(',', messages.ToArray()),
                                                           repeat, outputHandling, stackingMode, stackingTimeout, callTiming,
                                                           preMonitorDest, liveSpeechAttenuation, startChimeAttenuation, endChimeAttenuation, messageAttenuation));
                    if (response != null)
                    {
                        // A reply of another response type still has its error code translated
                        // below, but callId then stays uint.MaxValue.
                        var crResponse = response as OIP_ResponseCallId;                        
                        if (crResponse != null)
                        {
                            callId = crResponse.CallId;
                        }

                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Sends a start request for an id obtained from CreateCall. The OIERROR_INTERNAL_ERROR
        /// preset is replaced on both branches after the send, so it never reaches the caller.
        /// </summary>
        public TOIErrorCode StartCreatedCall(uint callId)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                // uint.MaxValue is the sentinel CreateCall leaves on failure. It is refused here
                // without contacting the server.
                if (callId == uint.MaxValue)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    err = TOIErrorCode.OIERROR_INTERNAL_ERROR;

                    var response = base.SendMessageAndWait(new OIP_StartCreatedCall(callId));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same guard and flow as StartCreatedCall, sending OIP_StopCall. The result is the
        /// translated reply code or OIERROR_NO_RESPONSE_RECEIVED.
        /// </summary>
        public TOIErrorCode StopCall(uint callId)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;
            
            if (this.IsConnected == true)
            {
                if (callId == uint.MaxValue)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_StopCall(callId));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Identical in shape to StopCall but sends OIP_AbortCall. The two differ only in the
        /// message type the server receives.
        /// </summary>
        public TOIErrorCode AbortCall(uint callId)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (callId == uint.MaxValue)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_AbortCall(callId));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// An empty resource list is rejected here, unlike the routing list in CreateCall. The
        /// resources are sent comma-joined, for example ["Zone3", "Zone4"] as "Zone3,Zone4".
        /// </summary>
        public TOIErrorCode AddToCall(uint callId, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (callId == uint.MaxValue || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_AddToCall(callId, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mirror of AddToCall with the same validation, sending OIP_RemoveFromCall.
        /// </summary>
        public TOIErrorCode RemoveFromCall(uint callId, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (callId == uint.MaxValue || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_RemoveFromCall(callId, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Parameterless request: only the connection state is checked before the send.
        /// </summary>
        public TOIErrorCode AckAllFaults()
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_AckAllFaults());
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        public TOIErrorCode ResetAllFaults()
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ResetAllFaults());
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Parameterless like AckAllFaults. The reply code is passed through TranslateErrorCode.
        /// </summary>
        public TOIErrorCode AckEvacAlarm()
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_AckEvacAlarm());
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// bAbortEvacCalls is forwarded unchanged in OIP_ResetEvacAlarmEx; this method does nothing
        /// else with it.
        /// </summary>
        public TOIErrorCode ResetEvacAlarm(bool bAbortEvacCalls)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ResetEvacAlarmEx(bAbortEvacCalls));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }


        /// <summary>
        /// Sends the same OIP_AckAllFaults message as AckAllFaults, so the two methods produce
        /// identical requests and results.
        /// </summary>
        public TOIErrorCode AckFaultAlarm()
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_AckAllFaults());
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Sends the same OIP_ResetAllFaults message as ResetAllFaults, so the two methods are
        /// interchangeable.
        /// </summary>
        public TOIErrorCode ResetFaultAlarm()
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ResetAllFaults());
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Calls the private overload of the same name, which C# selects by its out string
        /// parameter. It then turns the comma-separated result into a list. The list is never null:
        /// a null or empty string gives an empty list. Names are filled from the reply even when
        /// the returned code is not OIERROR_OK.
        /// </summary>
        public TOIErrorCode GetAudioInputNames(out List<string> names)
        {
            var err = GetAudioInputNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                // string.Split keeps empty entries and splits inside names. For example,
                // "Mic1,,Mic2" gives three items, the middle one "", and a name containing a comma
                // would come back as two items.
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// Same pattern as GetAudioInputNames, over the BGM channel name request.
        /// </summary>
        public TOIErrorCode GetBGMChannelNames(out List<string> names)
        {
            var err = GetBGMChannelNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// Same pattern as GetAudioInputNames, over the chime name request.
        /// </summary>
        public TOIErrorCode GetChimeNames(out List<string> names)
        {
            var err = GetChimeNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// Same pattern as GetAudioInputNames, over the message name request.
        /// </summary>
        public TOIErrorCode GetMessageNames(out List<string> names)
        {
            var err = GetMessageNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// Same pattern as GetAudioInputNames, over the zone group name request.
        /// </summary>
        public TOIErrorCode GetZoneGroupNames(out List<string> names)
        {
            var err = GetZoneGroupNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// sZoneGroupName may be null or empty. The private overload then sends the request without
        /// a group name instead of failing.
        /// </summary>
        public TOIErrorCode GetZoneNames(string sZoneGroupName, out List<string> names)
        {
            var err = GetZoneNames(sZoneGroupName, out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        /// <summary>
        /// configId stays uint.MaxValue unless the reply is an OIP_ResponseGetConfigId. A null
        /// reply or one of another type gives OIERROR_NO_RESPONSE_RECEIVED.
        /// </summary>
        public TOIErrorCode GetConfigId(out uint configId)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            configId = uint.MaxValue;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetConfigId()) as OIP_ResponseGetConfigId;
                if (response != null)
                {
                    configId = response.ConfigurationId;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// The list is comma-joined and bSub is forwarded unchanged. The message constructor takes
        /// the list first and the flag second, the reverse of this method's parameters.
        /// </summary>
        public TOIErrorCode SetSubscriptionResources(bool bSub, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetSubscriptionResources(string.Join(',', resources.ToArray()), bSub));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same validation and ordering as SetSubscriptionResources, sending
        /// OIP_SetSubscriptionResourceFaultState.
        /// </summary>
        public TOIErrorCode SetSubscriptionResourcesFaultState(bool bSub, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetSubscriptionResourceFaultState(string.Join(',', resources.ToArray()), bSub));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the other list-based subscription methods. It calls SendMessageAndWait
        /// without the base. prefix, which resolves to the same inherited method here.
        /// </summary>
        public TOIErrorCode SetSubscriptionBGMVolume(bool bSub, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = SendMessageAndWait(new OIP_SetSubscriptionBGMVolume(string.Join(',', resources.ToArray()), bSub));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Takes a single channel name, not a list. A null or empty channel is refused before
        /// anything is sent.
        /// </summary>
        public TOIErrorCode SetSubscriptionBGMRouting(bool bSub, string channel)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channel) == true)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetSubscriptionBGMRouting(channel, bSub));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// faultname is not checked locally and is passed to OIP_ReportFault as given. eventId
        /// stays uint.MaxValue unless the reply is an OIP_ResponseReportFault.
        /// </summary>
        public TOIErrorCode ReportFault(string faultname, out uint eventId)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            eventId = uint.MaxValue;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ReportFault(faultname)) as OIP_ResponseReportFault;
                if (response != null)
                {
                    eventId = response.EventId;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// The event id is sent without a local check. Unlike the call-id methods, uint.MaxValue is
        /// not rejected here, so that value reaches the server.
        /// </summary>
        public TOIErrorCode ResolveFault(uint eventid)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ResolveFault(eventid));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same as ResolveFault: no local check of eventid before OIP_AckFault is sent.
        /// </summary>
        public TOIErrorCode AckFault(uint eventid)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_AckFault(eventid));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same as ResolveFault: no local check of eventid before OIP_ResetFault is sent.
        /// </summary>
        public TOIErrorCode ResetFault(uint eventid)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_ResetFault(eventid));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// The message constructor takes the event group before the flag, the reverse of this
        /// method's parameter order.
        /// </summary>
        public TOIErrorCode SetSubscriptionEvents(bool bSubscribe, TOIDiagEventGroup eventGroup)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_SetSubscriptionEvents(eventGroup, bSubscribe));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// alarmType and bSub go to OIP_SetSubscriptionAlarm in the same order they arrive, with no
        /// local validation.
        /// </summary>
        public TOIErrorCode SubscribeToAlarmUpdates(TOIAlarmType alarmType, bool bSub)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_SetSubscriptionAlarm(alarmType, bSub));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Only the flag is sent, so the connection state is the sole local check.
        /// </summary>
        public TOIErrorCode SubscribeToUnitCountUpdates(bool bSub)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_SetSubscriptionUnitCount(bSub));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// volume is an int sent without any range check here. Only the resource list is validated,
        /// and it must be non-null and non-empty.
        /// </summary>
        public TOIErrorCode SetBgmVolume(int volume, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetBgmVolume(volume, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The resources are comma-joined. No step size is sent, so the amount of change is not set
        /// by this client.
        /// </summary>
        public TOIErrorCode IncrementBgmVolume(List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_IncrementBgmVolume(string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mirror of IncrementBgmVolume with the same validation, sending OIP_DecrementBgmVolume.
        /// </summary>
        public TOIErrorCode DecrementBgmVolume(List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_DecrementBgmVolume(string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Works on one channel name rather than a resource list. A null or empty name is refused
        /// before sending.
        /// </summary>
        public TOIErrorCode IncrementBgmChannelVolume(string channelName)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channelName) == true)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_IncrementBgmChannelVolume(channelName));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Mirror of IncrementBgmChannelVolume, sending OIP_DecrementBgmChannelVolume.
        /// </summary>
        public TOIErrorCode DecrementBgmChannelVolume(string channelName)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channelName) == true)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_DecrementBgmChannelVolume(channelName));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// This method rejects a whitespace-only channel through IsNullOrWhiteSpace.
        /// RemoveBgmRouting, ToggleBgmRouting and SetBgmRouting use IsNullOrEmpty, so for example "
        /// " is refused here but sent by them.
        /// </summary>
        public TOIErrorCode AddBgmRouting(string channel, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrWhiteSpace(channel) || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_AddBgmRouting(channel, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// A channel of only spaces passes this check and is sent, unlike in AddBgmRouting.
        /// </summary>
        public TOIErrorCode RemoveBgmRouting(string channel, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channel) || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_RemoveBgmRouting(channel, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same validation as RemoveBgmRouting. Channel and comma-joined resources go to
        /// OIP_ToggleBgmRouting in parameter order.
        /// </summary>
        public TOIErrorCode ToggleBgmRouting(string channel, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channel) || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_ToggleBgmRouting(channel, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// None of the six fields is range-checked here. For example, month 13 or hour 25 is sent
        /// as given, and only the server's reply code reports a problem.
        /// </summary>
        public TOIErrorCode SetDateAndTime(uint year, uint month, uint day, uint hour, uint minute, uint second)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_SetDateAndTime(year, month, day, hour, minute, second));
                if (response != null)
                {
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same validation as RemoveBgmRouting, sending channel and comma-joined resources in
        /// OIP_SetBgmRouting.
        /// </summary>
        public TOIErrorCode SetBgmRouting(string channel, List<string> resources)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(channel) || resources == null || resources.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetBgmRouting(channel, string.Join(',', resources.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The input name must be non-empty. It is sent alone, with no other local check.
        /// </summary>
        public TOIErrorCode ActivateVirtualControlInput(string virtualControlInput)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(virtualControlInput))
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_ActivateVirtualControlInput(virtualControlInput));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// deactivationType is forwarded unchanged beside the name. Only the name is validated.
        /// </summary>
        public TOIErrorCode DeactivateVirtualControlInput(string virtualControlInput, TOIVirtualControlInputDeactivation deactivationType)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (string.IsNullOrEmpty(virtualControlInput))
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_DeactivateVirtualControlInput(virtualControlInput, deactivationType));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Unlike the other subscription methods, the message constructor here takes the flag
        /// before the comma-joined list, matching this method's order.
        /// </summary>
        public TOIErrorCode SetSubscriptionVirtualControlInputs(bool bSubscription, List<string> virtualControlInputs)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            if (this.IsConnected == true)
            {
                if (virtualControlInputs == null || virtualControlInputs.Count == 0)
                {
                    err = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                }
                else
                {
                    var response = base.SendMessageAndWait(new OIP_SetSubscriptionVirtualControlInputs(bSubscription, string.Join(',', virtualControlInputs.ToArray())));
                    if (response != null)
                    {
                        err = TranslateErrorCode(response.ErrorCode);
                    }
                    else
                    {
                        err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Same list-building pattern as GetAudioInputNames, over the virtual control input name
        /// request.
        /// </summary>
        public TOIErrorCode GetVirtualControlInputNames(out List<string> names)
        {
            var err = GetVirtualControlInputNames(out string strNames);
            if (!String.IsNullOrEmpty(strNames))
            {
                names = new List<string>(strNames.Split(','));
            }
            else
            {
                names = new List<string>();
            }

            return err;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Supplies the raw comma-separated string for the public list overload. Any reply that is
        /// not an OIP_ResponseNames, including null, gives OIERROR_NO_RESPONSE_RECEIVED. names is
        /// then string.Empty, which the wrapper turns into an empty list.
        /// </summary>
        private TOIErrorCode GetAudioInputNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetAudioInputNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    // Names is copied as the reply holds it, even alongside a non-OK error code.
                    // The public wrapper guards against a null value with IsNullOrEmpty.
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the audio input variant, differing only in the request message type.
        /// </summary>
        private TOIErrorCode GetBGMChannelNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetBGMChannelNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the audio input variant, differing only in the request message type.
        /// </summary>
        private TOIErrorCode GetChimeNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetChimeNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the audio input variant, differing only in the request message type.
        /// </summary>
        private TOIErrorCode GetMessageNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetMessageNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the audio input variant, differing only in the request message type.
        /// </summary>
        private TOIErrorCode GetZoneGroupNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetZoneGroupNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// The only name query with an argument. Which request constructor is used depends on
        /// whether a zone group name was given.
        /// </summary>
        private TOIErrorCode GetZoneNames(string sZoneGroupName, out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                OpenInterfaceResponseMessage response;
                // A null or empty group name selects the parameterless OIP_GetZoneNames
                // constructor. Otherwise the name is included in the request.
                if (string.IsNullOrEmpty(sZoneGroupName) == true)
                {
                    response = base.SendMessageAndWait(new OIP_GetZoneNames());
                }
                else
                {
                    response = base.SendMessageAndWait(new OIP_GetZoneNames(sZoneGroupName));
                }

                // The cast is done after the branch so both requests share one reply check. A null
                // reply and a reply of another type both end in OIERROR_NO_RESPONSE_RECEIVED.
                var orResponse = response as OIP_ResponseNames;
                if (orResponse != null)
                {
                    names = orResponse.Names;
                    err = TranslateErrorCode(orResponse.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Same shape as the audio input variant, differing only in the request message type.
        /// </summary>
        private TOIErrorCode GetVirtualControlInputNames(out string names)
        {
            TOIErrorCode err = TOIErrorCode.OIERROR_NO_CONNECTION;

            names = string.Empty;

            if (this.IsConnected == true)
            {
                var response = base.SendMessageAndWait(new OIP_GetVirtualControlInputNames()) as OIP_ResponseNames;
                if (response != null)
                {
                    names = response.Names;
                    err = TranslateErrorCode(response.ErrorCode);
                }
                else
                {
                    err = TOIErrorCode.OIERROR_NO_RESPONSE_RECEIVED;
                }
            }

            return err;
        }

        /// <summary>
        /// Maps server error codes to the client's codes. Any OI_ERROR value without a case, as
        /// well as the explicitly listed protocol and internal codes, ends as
        /// OIERROR_INTERNAL_ERROR because that is the preset value. For example,
        /// ERROR_MUST_LOGIN_FIRST becomes OIERROR_NOT_REGISTERED, and ERROR_STRING_TOO_LONG becomes
        /// OIERROR_INTERNAL_ERROR.
        /// </summary>
        private static TOIErrorCode TranslateErrorCode(OI_ERROR ncoError)
        {
            TOIErrorCode returnError = TOIErrorCode.OIERROR_INTERNAL_ERROR;
            switch (ncoError)
            {
                case OI_ERROR.ERROR_OK:
                    returnError = TOIErrorCode.OIERROR_OK;
                    break;

                case OI_ERROR.ERROR_INVALID_PARAMETERS:
                    returnError = TOIErrorCode.OIERROR_INVALID_PARAMETERS;
                    break;

                case OI_ERROR.ERROR_MUST_LOGIN_FIRST:
                    returnError = TOIErrorCode.OIERROR_NOT_REGISTERED;
                    break;

                case OI_ERROR.ERROR_CALL_NO_LONGER_EXISTS:
                    returnError = TOIErrorCode.OIERROR_CALL_NO_LONGER_EXISTS;
                    break;

                case OI_ERROR.ERROR_UNEXPECTED_END:
                    returnError = TOIErrorCode.OIERROR_PROTOCOL_ERROR_UNEXPECTED_END;
                    break;

                case OI_ERROR.ERROR_INTERNAL:
                case OI_ERROR.ERROR_INVALID_MESSAGE_LENGTH:
                case OI_ERROR.ERROR_UNEXPECTED_COMMAND_TYPE:
                case OI_ERROR.ERROR_TOO_MUCH_UNMARSHAL_DATA:
                case OI_ERROR.ERROR_INVALID_MESSAGETYPE:
                case OI_ERROR.ERROR_STRING_TOO_LONG:
                    returnError = TOIErrorCode.OIERROR_INTERNAL_ERROR;
                    break;
            }
            return returnError;
        }

        #region Callback handler methods

        /// <summary>
        /// Splits the comma-separated resource string into a list for the event. An empty Resources
        /// string yields a list holding one "" entry, not an empty list, unlike the name getters
        /// above.
        /// </summary>
        private void Handle_OIP_NotifyResources(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyResources;
            if (nrMsg != null)
            {
                // For example, Resources "Zone1,Zone2" gives ["Zone1", "Zone2"], and CallId,
                // Priority and State pass through unchanged.
                ResourceStateChanged?.Invoke(this, new OIResourceStateEventArgs(new List<string>(nrMsg.Resources.Split(",")), nrMsg.CallId, nrMsg.Priority, nrMsg.State));
            }
        }

        /// <summary>
        /// Same splitting as Handle_OIP_NotifyResources, paired with the message's
        /// ResourceFaultState.
        /// </summary>
        private void Handle_OIP_NotifyResourceFaultStates(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyResourceFaultState;
            if (nrMsg != null)
            {
                ResourceFaultStateChanged?.Invoke(this, new OIResourceFaultStateEventArgs(new List<string>(nrMsg.Resources.Split(",")), nrMsg.ResourceFaultState));
            }
        }

        /// <summary>
        /// Only the routing field is split. For example, Routing "Zone1,Zone2" with channel "Ch1"
        /// gives channel "Ch1" and the list ["Zone1", "Zone2"], and the Added flag is passed as
        /// received.
        /// </summary>
        private void Handle_OIP_NotifyBgmRouting(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyBGMRouting;
            if (nrMsg != null)
            {
                BGMRoutingChanged?.Invoke(this, new OIBGMRoutingChangedEventArgs(nrMsg.Channel, new List<string>(nrMsg.Routing.Split(",")), nrMsg.Added));
            }
        }

        /// <summary>
        /// Zone and Volume are passed straight through, with no splitting or conversion.
        /// </summary>
        private void Handle_OIP_NotifyBgmVolume(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyBGMVolume;
            if (nrMsg != null)
            {
                BGMVolumeChanged?.Invoke(this, new OIBGMVolumeChangedEventArgs(nrMsg.Zone, nrMsg.Volume));
            }
        }

        /// <summary>
        /// Forwards the call id and state from the notification. These are the ids CreateCall
        /// returns through its callId output.
        /// </summary>
        private void Handle_OIP_NotifyCall(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyCall;
            if (nrMsg != null)
            {
                CallStateChanged?.Invoke(this, new OICallStateChangedEventArgs(nrMsg.CallId, nrMsg.CallState));
            }
        }

        /// <summary>
        /// Answers each keep-alive by sending a new OIP_KeepAlive. It uses SendMessage rather than
        /// SendMessageAndWait, so this handler does not wait for any reply. The incoming message
        /// itself is not inspected.
        /// </summary>
        private void Handle_OIP_KeepAlive(OpenInterfaceMessage msg)
        {
            base.SendMessage(new OIP_KeepAlive());
        }

        private void Handle_OIP_NotifyAlarm(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyAlarm;
            if (nrMsg != null)
            {
                AlarmUpdate?.Invoke(this, new OIAlarmStateChangedEventArgs(nrMsg.AlarmType, nrMsg.AlarmState));
            }
        }

        /// <summary>
        /// Forwards UnitCount unchanged in the event arguments.
        /// </summary>
        private void Handle_OIP_NotifyUnitCount(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyUnitCount;
            if (nrMsg != null)
            {
                UnitCountChanged?.Invoke(this, new OIUnitCountChangedEventArgs(nrMsg.UnitCount));
            }
        }

        private void Handle_OIP_NotifyDiagEvent(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyDiagEvent;
            if (nrMsg != null)
            {
                DiagEventNotification?.Invoke(this, new OIDiagEventEventArgs(nrMsg.Action, nrMsg.DiagEvent));
            }
        }

        /// <summary>
        /// Splits the comma-separated input names the same way as the resource handlers. An empty
        /// string therefore gives one "" entry.
        /// </summary>
        private void Handle_OIP_NotifyVirtualControlInputState(OpenInterfaceMessage msg)
        {
            var nrMsg = msg as OIP_NotifyVirtualControlInputState;
            if (nrMsg != null)
            {
                VirtualControlInputStateChanged?.Invoke(this, new OIVirtualControlInputStateChangedEventArgs(new List<string>(nrMsg.VirtualControlInputs.Split(",")), nrMsg.VirtualControlInputState));
            }
        }

        #endregion

        #endregion

    }
}
