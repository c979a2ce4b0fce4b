/*
 * Serves as the shared base for ONVIF SOAP messages. It names each supported operation in an enum,
 * maps operations to SOAP action URIs and back, and turns an incoming action plus raw XML into a
 * typed message object. An outgoing request goes from a subclass's GetString through
 * GetWebResponse into GetResponseInternal. That method POSTs the XML over one static HttpClient,
 * puts the action in an X-SOAPAction header, and maps the HTTP result or SOAP fault to an
 * OnvifCommunicationError. CreateObject and CreateString wrap XmlSerializer for the two
 * directions, and GetRenewalTime converts a PT duration into seconds. The two lookup tables are
 * built once at type initialization, the reverse one from the forward one, so their declaration
 * order matters.
 */
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages
{

    /// <summary>
    /// Abstract class for info, request and response.
    /// </summary>
    public abstract class OnvifMessage
    {
        /// <summary>
        /// Message type.
        /// </summary>
        public enum OnvifMessageType
        {
            /// <summary>
            /// Zero value meaning "no type": the constructor rejects it and MessageTypeToSoap has
            /// no entry for it. Every later member takes its number from declaration order, so
            /// inserting a member shifts the numeric value of each member after it.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// ONVIF protocol related.
            /// </summary>
            SoapError,

            /// <summary>
            /// Devcie service methods.
            /// http://www.onvif.org/ver10/device/wsdl
            /// </summary>
            GetCapabilities,
            /// <summary>
            /// Maps to the device service action GetSystemDateAndTime, not to an action named
            /// GetDateTime.
            /// </summary>
            GetDateTime,
            GetDeviceInformation,
            /// <summary>
            /// Its action URI is a literal deviceio URI rather than one built from a namespace
            /// constant.
            /// </summary>
            GetDigitalInputs,
            GetHostname,
            GetNetworkInterfaces,
            GetNetworkProtocols,
            GetRelayOutputs,
            GetScopes,
            GetServiceCapabilities,
            GetServices,
            SendAuxiliaryCommand,
            SetRelayOutputState,

            /// <summary>
            /// EEvent service methods.
            /// http://www.onvif.org/ver10/events/wsdl
            /// </summary>
            AddEventBrokerRequest,
            /// <summary>
            /// Event members carry a Request suffix. Their action URIs sit under EventPortType or
            /// PullPointSubscription, except the unsubscribe and subscribe members, which use
            /// WS-Notification URIs.
            /// </summary>
            CreatePullPointSubscriptionRequest,
            DeleteEventBrokerRequest,
            GetEventBrokersRequest,
            /// <summary>
            /// The enum name lacks the Request suffix, but its action URI ends in
            /// GetEventPropertiesRequest.
            /// </summary>
            GetEventProperties,
            /// <summary>
            /// Event service capabilities. CreateOnvifMessage parses it with the same
            /// OnvifGetServiceCapabilities type used for the device-service GetServiceCapabilities.
            /// </summary>
            GetServiceCapabilitiesRequest,
            PullMessagesRequest,
            PullPointUnsubscribeRequest,
            SubscribeRequest, // Subscribe is deprecated in ONVIF core >= 2.4!

            /// <summary>
            /// Media service methods.
            /// http://www.onvif.org/ver10/media/wsdl
            /// </summary>
            AddAudioDecoderConfiguration,
            AddAudioOutputConfiguration,
            CreateProfile,
            DeleteProfile,
            /// <summary>
            /// Mapped to the Media2 (ver20) namespace, unlike most media members, and parsed with
            /// the singular-named OnvifGetAnalyticsConfiguration type.
            /// </summary>
            GetAnalyticsConfigurations,
            GetAudioDecoderConfiguration,
            GetAudioDecoderConfigurations,
            GetAudioDecoderConfigurationOptions,
            /// <summary>
            /// Same operation name as GetAudioDecoderConfigurationOptions but mapped to the Media2
            /// namespace. The V2 suffix keeps the two enum members and their action URIs distinct.
            /// </summary>
            GetAudioDecoderConfigurationOptionsV2,
            GetAudioEncoderConfiguration,
            GetAudioEncoderConfigurations,
            GetAudioEncoderConfigurationOptions,
            GetAudioOutputs,
            GetAudioOutputConfigurations,
            GetAudioOutputConfigurationOptions,
            GetAudioSourceConfigurations,
            GetAudioSources,
            GetCompatibleAudioDecoderConfigurations,
            GetCompatibleAudioOutputConfigurations,
            GetProfiles,
            /// <summary>
            /// Media2 variant of GetProfiles. CreateOnvifMessage parses it with OnvifGetProfilesv2
            /// rather than OnvifGetProfiles.
            /// </summary>
            GetProfilesv2,
            /// <summary>
            /// GetRules and GetSupportedRules map to a ver20 analytics URI written out literally,
            /// not to a media namespace constant.
            /// </summary>
            GetRules,
            /// <summary>
            /// Media2 GetServiceCapabilities. It is kept separate from the device and PTZ members
            /// of the same operation so that each has its own unique action URI.
            /// </summary>
            GetServiceCapabilitiesMedia,
            GetSnapshotUri,
            GetStreamUri,
            GetSupportedRules,
            GetVideoAnalyticsConfigurations,
            GetVideoEncoderConfigurationOptions,
            GetVideoEncoderConfiguration,
            GetVideoEncoderConfigurations,
            GetVideoSourceConfigurations,
            GetVideoSources,
            RemoveAudioDecoderConfiguration,
            RemoveAudioEncoderConfiguration,
            RemoveAudioOutputConfiguration,
            RemoveAudioSourceConfiguration,
            RemoveMetadataConfiguration,
            RemovePTZConfiguration,
            RemoveVideoAnalyticsConfiguration,
            RemoveVideoEncoderConfiguration,
            RemoveVideoSourceConfiguration,
            SetVideoEncoderConfiguration,

            /// <summary>
            /// PTZ service methods.
            /// </summary>
            AbsoluteMove,
            /// <summary>
            /// PTZ actions use the ver20 PTZ namespace, which CreateString serializes with the tptz
            /// prefix.
            /// </summary>
            ContinuousMove,
            GetConfigurations,
            GetNode,
            GetNodes,
            GetPresets,
            GetPresetTours,
            /// <summary>
            /// PTZ GetServiceCapabilities, distinct from the device and Media2 ones. The map and
            /// the factory both use the enum spelling as it stands.
            /// </summary>
            GetServiceCapabilitesPTZ,
            GetStatus,
            GotoHomePosition,
            GotoPreset,
            RelativeMove,
            RemovePreset,
            /// <summary>
            /// PTZ-namespace SendAuxiliaryCommand. The device-service one is the
            /// SendAuxiliaryCommand member, and CreateOnvifMessage parses each with its own class.
            /// </summary>
            SendAuxiliaryCommandPTZ,
            SetPreset,
            Stop,

            /// <summary>
            /// Responses (except SOAP error responses, these are given as SoapError type).
            /// </summary>
            GetCapabilitiesResponse,
            /// <summary>
            /// Only CreatePullPointSubscriptionRequestResponse, PullMessagesRequestResponse,
            /// PullPointUnsubscribeRequestResponse and SubscribeRequestResponse have action URIs in
            /// MessageTypeToSoap. Any other response type sent through GetResponseInternal ends
            /// with UnknownMessageType. CreateOnvifMessage turns even those four actions into an
            /// UnknownAction SoapError, because its switch has no case for them.
            /// </summary>
            GetDateTimeResponse,
            GetDeviceInformationResponse,
            GetDigitalInputsResponse,
            GetHostnameResponse,
            GetNetworkInterfacesResponse,
            GetNetworkProtocolsResponse,
            GetRelayOutputsResponse,
            GetScopesResponse,
            GetServiceCapabilitiesResponse,
            GetServicesResponse,
            SendAuxiliaryCommandResponse,
            SetRelayOutputStateResponse,
            AddEventBrokerRequestResponse,
            CreatePullPointSubscriptionRequestResponse,
            DeleteEventBrokerRequestResponse,
            GetEventBrokersRequestResponse,
            GetEventPropertiesResponse,
            GetServiceCapabilitiesRequestResponse,
            PullMessagesRequestResponse,
            PullPointUnsubscribeRequestResponse,
            SubscribeRequestResponse,
            AddAudioDecoderConfigurationResponse,
            AddAudioOutputConfigurationResponse,
            CreateProfileResponse,
            DeleteProfileResponse,
            GetAnalyticsConfigurationsResponse,
            GetAudioDecoderConfigurationResponse,
            GetAudioDecoderConfigurationsResponse,
            GetAudioDecoderConfigurationOptionsResponse,
            GetAudioDecoderConfigurationOptionsResponseV2,
            GetAudioEncoderConfigurationResponse,
            GetAudioEncoderConfigurationsResponse,
            GetAudioEncoderConfigurationOptionsResponse,
            GetAudioOutputsResponse,
            GetAudioOutputConfigurationsResponse,
            GetAudioOutputConfigurationOptionsResponse,
            GetAudioSourceConfigurationsResponse,
            GetAudioSourcesResponse,
            GetCompatibleAudioDecoderConfigurationsResponse,
            GetCompatibleAudioOutputConfigurationsResponse,
            GetProfilesResponse,
            GetProfilesv2Response,
            GetRulesResponse,
            GetServiceCapabilitiesMediaResponse,
            GetSnapshotUriResponse,
            GetStreamUriResponse,
            GetSupportedRulesResponse,
            GetVideoAnalyticsConfigurationResponse,
            GetVideoAnalyticsConfigurationsResponse,
            GetVideoEncoderConfigurationOptionsResponse,
            GetVideoEncoderConfigurationResponse,
            GetVideoEncoderConfigurationsResponse,
            GetVideoSourcesResponse,
            GetVideoSourceConfigurationsResponse,
            RemoveAudioDecoderConfigurationResponse,
            RemoveAudioEncoderConfigurationResponse,
            RemoveAudioOutputConfigurationResponse,
            RemoveAudioSourceConfigurationResponse,
            RemoveMetadataConfigurationResponse,
            RemovePTZConfigurationResponse,
            RemoveVideoAnalyticsConfigurationResponse,
            RemoveVideoEncoderConfigurationResponse,
            RemoveVideoSourceConfigurationResponse,
            SetVideoEncoderConfigurationResponse,
            AbsoluteMoveResponse,
            ContinuousMoveResponse,
            GetConfigurationsResponse,
            GetNodeResponse,
            GetNodesResponse,
            GetPresetsResponse,
            GetPresetToursResponse,
            GetServiceCapabilitesPTZResponse,
            GetStatusResponse,
            GotoHomePositionResponse,
            GotoPresetResponse,
            RelativeMoveResponse,
            RemovePresetResponse,
            SendAuxiliaryCommandPTZResponse,
            SetPresetResponse,
            StopResponse
        }

        /// <summary>
        /// CreateString binds the error, envelope and encoding namespaces to the ter, env and enc
        /// prefixes when it serializes.
        /// </summary>
        protected const string OnvifErrorNameSpace = "http://www.onvif.org/ver10/error";
        protected const string SoapEnvelopeNameSpace = "http://www.w3.org/2003/05/soap-envelope";
        protected const string SoapEncodingNameSpace = "http://www.w3.org/2003/05/soap-encoding";
        /// <summary>
        /// Service namespace roots. MessageTypeToSoap appends an operation name to these to form
        /// SOAP action URIs.
        /// </summary>
        public const string DeviceServiceNamespace = "http://www.onvif.org/ver10/device/wsdl";
        public const string EventServiceNamespace = "http://www.onvif.org/ver10/events/wsdl";
        public const string MediaServiceNamespace = "http://www.onvif.org/ver10/media/wsdl";
        public const string Media2ServiceNamespace = "http://www.onvif.org/ver20/media/wsdl";
        public const string PtzServiceNamespace = "http://www.onvif.org/ver20/ptz/wsdl";
        public const string IOServiceNamespace = "http://www.onvif.org/ver10/deviceIO/wsdl";
        public const string ReplayServiceNamespace = "http://www.onvif.org/ver10/replay/wsdl";
        public const string SearchServiceNamespace = "http://www.onvif.org/ver10/search/wsdl";
        public const string RecordingServiceNamespace = "http://www.onvif.org/ver10/recording/wsdl";
        public const string ImagingServiceNamespace = "http://www.onvif.org/ver20/imaging/wsdl";

        /// <summary>
        /// Name of the header that carries the action URI on each outgoing POST built in
        /// GetResponseInternal.
        /// </summary>
        public const string SoapActionHeader = "X-SOAPAction";
        /// <summary>
        /// Given to StringContent together with UTF-8, so the request goes out as
        /// application/soap+xml with a utf-8 charset parameter.
        /// </summary>
        private const string ContentType = "application/soap+xml";
        /// <summary>
        /// Milliseconds, as passed to Task.Wait: how long GetResponseInternal waits for
        /// ReadAsStringAsync. This limit is separate from the cancellation token that bounds
        /// SendAsync.
        /// </summary>
        private const int READASSTRINGASYNCTIMEOUT = 5000;

        /// <summary>
        /// Message type.
        /// </summary>
        private readonly OnvifMessageType m_messageType;

        /// <summary>
        /// Forward map from operation to SOAP action URI, used for the X-SOAPAction header and in
        /// log text. A type missing here can neither be sent nor be recognised by
        /// CreateOnvifMessage. Every value must be unique, because SoapMessageToType is built from
        /// it by ToDictionary, which throws on a repeated key and would make type initialization
        /// fail.
        /// </summary>
        protected static Dictionary<OnvifMessageType, string> MessageTypeToSoap =
            new Dictionary<OnvifMessageType, string>()
            {
            { OnvifMessageType.GetCapabilities, DeviceServiceNamespace + "/GetCapabilities" },
        { OnvifMessageType.GetDateTime, DeviceServiceNamespace + "/GetSystemDateAndTime" },
        { OnvifMessageType.GetDeviceInformation, DeviceServiceNamespace + "/GetDeviceInformation" },
        { OnvifMessageType.GetDigitalInputs, "http://www.onvif.org/ver10/deviceio/wsdl/GetDigitalInputs" },
        { OnvifMessageType.GetHostname, DeviceServiceNamespace + "/GetHostname" },
        { OnvifMessageType.GetNetworkInterfaces, DeviceServiceNamespace + "/GetNetworkInterfaces" },
        { OnvifMessageType.GetNetworkProtocols, DeviceServiceNamespace + "/GetNetworkProtocols" },
        { OnvifMessageType.GetRelayOutputs, DeviceServiceNamespace + "/GetRelayOutputs" },
        { OnvifMessageType.GetScopes, DeviceServiceNamespace + "/GetScopes" },
        { OnvifMessageType.GetServiceCapabilities, DeviceServiceNamespace + "/GetServiceCapabilities" },
        { OnvifMessageType.GetServices, DeviceServiceNamespace + "/GetServices" },
        { OnvifMessageType.SendAuxiliaryCommand, DeviceServiceNamespace + "/SendAuxiliaryCommand" },
        { OnvifMessageType.SetRelayOutputState, DeviceServiceNamespace + "/SetRelayOutputState" },
        { OnvifMessageType.AddEventBrokerRequest, EventServiceNamespace + "/EventPortType/AddEventBrokerRequest" },
        { OnvifMessageType.CreatePullPointSubscriptionRequest, EventServiceNamespace + "/EventPortType/CreatePullPointSubscriptionRequest" },
        { OnvifMessageType.DeleteEventBrokerRequest, EventServiceNamespace + "/EventPortType/DeleteEventBrokerRequest" },
        { OnvifMessageType.GetEventBrokersRequest, EventServiceNamespace + "/EventPortType/GetEventBrokersRequest" },
        { OnvifMessageType.GetEventProperties, EventServiceNamespace + "/EventPortType/GetEventPropertiesRequest" },
        { OnvifMessageType.GetServiceCapabilitiesRequest, EventServiceNamespace + "/EventPortType/GetServiceCapabilitiesRequest" },
        { OnvifMessageType.PullMessagesRequest, EventServiceNamespace + "/PullPointSubscription/PullMessagesRequest" },
        { OnvifMessageType.PullPointUnsubscribeRequest, "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest" },
        { OnvifMessageType.SubscribeRequest, "http://docs.oasis-open.org/wsn/bw-2/NotificationProducer/SubscribeRequest" },
        { OnvifMessageType.AddAudioDecoderConfiguration, MediaServiceNamespace + "/AddAudioDecoderConfiguration" },
        { OnvifMessageType.AddAudioOutputConfiguration, MediaServiceNamespace + "/AddAudioOutputConfiguration" },
        { OnvifMessageType.CreateProfile, MediaServiceNamespace + "/CreateProfile" },
        { OnvifMessageType.DeleteProfile, MediaServiceNamespace + "/DeleteProfile" },
        { OnvifMessageType.GetAnalyticsConfigurations, Media2ServiceNamespace + "/GetAnalyticsConfigurations" },
        { OnvifMessageType.GetAudioDecoderConfiguration, MediaServiceNamespace + "/GetAudioDecoderConfiguration" },
        { OnvifMessageType.GetAudioDecoderConfigurations, MediaServiceNamespace + "/GetAudioDecoderConfigurations" },
        { OnvifMessageType.GetAudioDecoderConfigurationOptions, MediaServiceNamespace + "/GetAudioDecoderConfigurationOptions" },
        { OnvifMessageType.GetAudioDecoderConfigurationOptionsV2, Media2ServiceNamespace + "/GetAudioDecoderConfigurationOptions" },
        { OnvifMessageType.GetAudioEncoderConfiguration, MediaServiceNamespace + "/GetAudioEncoderConfiguration" },
        { OnvifMessageType.GetAudioEncoderConfigurations, MediaServiceNamespace + "/GetAudioEncoderConfigurations" },
        { OnvifMessageType.GetAudioEncoderConfigurationOptions, MediaServiceNamespace + "/GetAudioEncoderConfigurationOptions" },
        { OnvifMessageType.GetAudioOutputs, MediaServiceNamespace + "/GetAudioOutputs" },
        { OnvifMessageType.GetAudioOutputConfigurations, MediaServiceNamespace + "/GetAudioOutputConfigurations" },
        { OnvifMessageType.GetAudioOutputConfigurationOptions, MediaServiceNamespace + "/GetAudioOutputConfigurationOptions" },
        { OnvifMessageType.GetAudioSources, MediaServiceNamespace + "/GetAudioSources" },
        { OnvifMessageType.GetAudioSourceConfigurations, MediaServiceNamespace + "/GetAudioSourceConfigurations" },
        { OnvifMessageType.GetCompatibleAudioDecoderConfigurations, MediaServiceNamespace + "/GetCompatibleAudioDecoderConfigurations" },
        { OnvifMessageType.GetCompatibleAudioOutputConfigurations, MediaServiceNamespace + "/GetCompatibleAudioOutputConfigurations" },
        { OnvifMessageType.GetProfiles, MediaServiceNamespace + "/GetProfiles" },
        { OnvifMessageType.GetProfilesv2, Media2ServiceNamespace + "/GetProfiles" },
        { OnvifMessageType.GetRules, "http://www.onvif.org/ver20/analytics/wsdl/GetRules" },
        { OnvifMessageType.GetServiceCapabilitiesMedia, Media2ServiceNamespace + "/GetServiceCapabilities" },
        { OnvifMessageType.GetSnapshotUri, MediaServiceNamespace + "/GetSnapshotUri" },
        { OnvifMessageType.GetStreamUri, MediaServiceNamespace + "/GetStreamUri" },
        { OnvifMessageType.GetSupportedRules, "http://www.onvif.org/ver20/analytics/wsdl/GetSupportedRules" },
        { OnvifMessageType.GetVideoAnalyticsConfigurations, MediaServiceNamespace + "/GetVideoAnalyticsConfigurations" },
        { OnvifMessageType.GetVideoEncoderConfigurationOptions, MediaServiceNamespace + "/GetVideoEncoderConfigurationOptions" },
        { OnvifMessageType.GetVideoEncoderConfiguration, MediaServiceNamespace + "/GetVideoEncoderConfiguration" },
        { OnvifMessageType.GetVideoEncoderConfigurations, MediaServiceNamespace + "/GetVideoEncoderConfigurations" },
        { OnvifMessageType.GetVideoSources, MediaServiceNamespace + "/GetVideoSources" },
        { OnvifMessageType.GetVideoSourceConfigurations, MediaServiceNamespace + "/GetVideoSourceConfigurations" },
        { OnvifMessageType.RemoveAudioDecoderConfiguration, MediaServiceNamespace + "/RemoveAudioDecoderConfiguration" },
        { OnvifMessageType.RemoveAudioEncoderConfiguration, MediaServiceNamespace + "/RemoveAudioEncoderConfiguration" },
        { OnvifMessageType.RemoveAudioOutputConfiguration, MediaServiceNamespace + "/RemoveAudioOutputConfiguration" },
        { OnvifMessageType.RemoveAudioSourceConfiguration, MediaServiceNamespace + "/RemoveAudioSourceConfiguration" },
        { OnvifMessageType.RemoveMetadataConfiguration, MediaServiceNamespace + "/RemoveMetadataConfiguration" },
        { OnvifMessageType.RemovePTZConfiguration, MediaServiceNamespace + "/RemovePTZConfiguration" },
        { OnvifMessageType.RemoveVideoAnalyticsConfiguration, MediaServiceNamespace + "/RemoveVideoAnalyticsConfiguration" },
        { OnvifMessageType.RemoveVideoEncoderConfiguration, MediaServiceNamespace + "/RemoveVideoEncoderConfiguration" },
        { OnvifMessageType.RemoveVideoSourceConfiguration, MediaServiceNamespace + "/RemoveVideoSourceConfiguration" },
        { OnvifMessageType.SetVideoEncoderConfiguration, MediaServiceNamespace + "/SetVideoEncoderConfiguration" },
        { OnvifMessageType.AbsoluteMove, PtzServiceNamespace + "/AbsoluteMove" },
        { OnvifMessageType.ContinuousMove, PtzServiceNamespace + "/ContinuousMove" },
        { OnvifMessageType.GetConfigurations, PtzServiceNamespace + "/GetConfigurations" },
        { OnvifMessageType.GetNode, PtzServiceNamespace + "/GetNode" },
        { OnvifMessageType.GetNodes, PtzServiceNamespace + "/GetNodes" },
        { OnvifMessageType.GetPresets, PtzServiceNamespace + "/GetPresets" },
        { OnvifMessageType.GetPresetTours, PtzServiceNamespace + "/GetPresetTours" },
        { OnvifMessageType.GetServiceCapabilitesPTZ, PtzServiceNamespace + "/GetServiceCapabilities" },
        { OnvifMessageType.GetStatus, PtzServiceNamespace + "/GetStatus" },
        { OnvifMessageType.GotoHomePosition, PtzServiceNamespace + "/GotoHomePosition" },
        { OnvifMessageType.GotoPreset, PtzServiceNamespace + "/GotoPreset" },
        { OnvifMessageType.RelativeMove, PtzServiceNamespace + "/RelativeMove" },
        { OnvifMessageType.RemovePreset, PtzServiceNamespace + "/RemovePreset" },
        { OnvifMessageType.SendAuxiliaryCommandPTZ, PtzServiceNamespace + "/SendAuxiliaryCommand" },
        { OnvifMessageType.SetPreset, PtzServiceNamespace + "/SetPreset" },
        { OnvifMessageType.Stop, PtzServiceNamespace + "/Stop" },
        { OnvifMessageType.CreatePullPointSubscriptionRequestResponse, EventServiceNamespace + "/EventPortType/CreatePullPointSubscriptionResponse" },
        { OnvifMessageType.PullMessagesRequestResponse, EventServiceNamespace + "/PullPointSubscription/PullMessagesResponse" },
        { OnvifMessageType.PullPointUnsubscribeRequestResponse, "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeResponse" },
        { OnvifMessageType.SubscribeRequestResponse, "http://docs.oasis-open.org/wsn/bw-2/NotificationProducer/SubscribeResponse" }
            };

        /// <summary>
        /// Reverse map from action URI to type, used only by CreateOnvifMessage. It must stay after
        /// MessageTypeToSoap, since static initializers run in textual order and an earlier
        /// placement would read a null dictionary. It is a one-time copy, so later changes to
        /// MessageTypeToSoap do not reach it. Lookups use the default case-sensitive comparer, so
        /// the incoming action must match the stored URI exactly.
        /// </summary>
        private static Dictionary<string, OnvifMessageType> SoapMessageToType =
            MessageTypeToSoap.ToDictionary(i => i.Value, i => i.Key);

        /// <summary>
        /// One HttpClient shared by every message and thread so that connections can be reused.
        /// Per-request values such as the action header go on each HttpRequestMessage, never on
        /// this client. The Manual certificate option stops the handler from picking a client
        /// certificate from the store by itself.
        /// </summary>
        private static readonly HttpClient m_httpClient = new HttpClient(new HttpClientHandler()
        {
            ClientCertificateOptions = ClientCertificateOption.Manual,
        });

        /// <summary>
        /// Fixes the message type for the object's lifetime; each subclass passes its own type
        /// here.
        /// </summary>
        protected OnvifMessage(OnvifMessageType messType)
        {
            // Unknown has no action URI, so a message carrying it could never be sent or matched.
            if (messType == OnvifMessageType.Unknown)
            {
                throw new ArgumentException(nameof(messType));
            }
            m_messageType = messType;
        }

        #region Public Methods

        /// <returns>0 on parse error.</returns>
        public static float GetRenewalTime(string renewalTime)
        {
            // Stays 0 for null, blank or non-matching input. float.TryParse also sets it to 0 when
            // parsing fails.
            float retTime = 0;
            if (!string.IsNullOrWhiteSpace(renewalTime))
            {
                // Upper-casing lets lower-case input such as pt1.5m match. The pattern looks
                // anywhere in the string for PT, one to four digit or dot characters, then a unit
                // letter. PT10S gives 10, while PT12345S fails because five digits exceed the
                // four-character group. P1DT2H also fails, because the letters P and T never stand
                // side by side.
                Match m = Regex.Match(renewalTime.ToUpper(CultureInfo.InvariantCulture), @"PT([0-9|.]{1,4})[H|M|S]");
                // Only the first match is read, so for PT1M30S the group is 1 and the unit is M,
                // and the trailing 30S is ignored. AllowDecimalPoint with the invariant culture
                // accepts 1.5 but no sign or thousands separator.
                if (m.Success && float.TryParse(m.Groups[1].Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out retTime))
                {
                    // The unit is taken from the last character of the match, not of the whole
                    // input string.
                    char lastChar = m.Value.Last();
                    switch (lastChar)
                    {
                        // Seconds need no scaling: PT10S stays 10.
                        case 'S':
                            break;
                        case 'M':
                            // Minutes to seconds: PT1.5M becomes 1.5 * 60 = 90.
                            retTime *= 60;
                            break;
                        case 'H':
                            // Hours to seconds: PT2H becomes 2 * 3600 = 7200.
                            retTime *= 3600;
                            break;
                        default:
                            // Any other final character gives 0, the same result as a parse error.
                            retTime = 0;
                            break;
                    }
                }
            }
            // Seconds as a float, so fractional input such as PT0.5S returns 0.5.
            return retTime;
        }

        /// <summary>
        /// Subclasses return the XML body to send. GetResponseInternal treats a null result as
        /// nothing to send and returns null with error Unknown.
        /// </summary>
        public abstract string GetString();


        /// <returns>NULL on error.</returns>
        public static OnvifMessage CreateOnvifMessage(OnvifLogger logger, string soapAction, string rawMessage)
        {
            // Null arguments throw at once. A known action with empty raw text is still handed to
            // that type's CreateObject.
            if (soapAction == null)
            {
                throw new ArgumentNullException(nameof(soapAction));
            }
            if (rawMessage == null)
            {
                throw new ArgumentNullException(nameof(rawMessage));
            }
            OnvifMessage message;
            // Exact lookup of the incoming action URI. Anything not in the reverse map goes to the
            // else branch and becomes an UnknownAction SoapError, not null.
            if (SoapMessageToType.TryGetValue(soapAction, out var messageType))
            {
                // Each handled case delegates parsing to the subclass's static CreateObject. Types
                // that have an action URI but no case here reach default and become UnknownAction
                // too; examples are CreateProfile, GetAudioDecoderConfiguration, the Remove media
                // actions and the four mapped responses.
                switch (messageType)
                {
                    case OnvifMessageType.Unknown:
                        message = new SoapError("env:Sender", "ter:UnknownAction", "Unknown Action", "An unknown action is specified.");
                        break;
                    case OnvifMessageType.GetCapabilities:
                        message = OnvifGetCapabilities.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetDateTime:
                        message = OnvifGetDateTime.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetNetworkInterfaces:
                        message = OnvifGetNetworkInterfaces.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetNetworkProtocols:
                        message = OnvifGetNetworkProtocols.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetDeviceInformation:
                        message = OnvifGetDeviceInformation.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetDigitalInputs:
                        message = OnvifGetDigitalInputs.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetHostname:
                        message = OnvifGetHostname.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetRelayOutputs:
                        message = OnvifGetRelayOutputs.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetScopes:
                        message = OnvifGetScopes.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetServiceCapabilities:
                        message = OnvifGetServiceCapabilities.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetServices:
                        message = OnvifGetServices.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SendAuxiliaryCommand:
                        message = OnvifSendAuxiliaryCommand.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SetRelayOutputState:
                        message = OnvifSetRelayOutputState.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.AddEventBrokerRequest:
                        // Event, Media and PTZ classes are qualified by sub-namespace, since names
                        // such as OnvifGetServiceCapabilities and OnvifSendAuxiliaryCommand exist
                        // in more than one of them.
                        message = OnvifMessages.Events.OnvifAddEventBroker.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.CreatePullPointSubscriptionRequest:
                        message = OnvifMessages.Events.OnvifCreatePullPointSubscriptionRequest.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.DeleteEventBrokerRequest:
                        message = OnvifMessages.Events.OnvifDeleteEventBroker.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetEventBrokersRequest:
                        message = OnvifMessages.Events.OnvifGetEventBrokers.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetEventProperties:
                        message = OnvifMessages.Events.OnvifGetEventProperties.CreateObject(logger, rawMessage);
                        break;
                    // The event-service capabilities request is parsed with the device-level
                    // OnvifGetServiceCapabilities, while Media and PTZ each use their own
                    // namespaced class.
                    case OnvifMessageType.GetServiceCapabilitiesRequest:
                        message = OnvifGetServiceCapabilities.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.PullMessagesRequest:
                        message = OnvifMessages.Events.OnvifPullMessagesRequest.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.PullPointUnsubscribeRequest:
                        message = OnvifMessages.Events.OnvifPullPointUnsubscribeRequest.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SubscribeRequest:
                        message = OnvifMessages.Events.OnvifSubscribeRequest.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioOutputs:
                        message = OnvifMessages.Media.OnvifGetAudioOutputs.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioSources:
                        message = OnvifMessages.Media.OnvifGetAudioSources.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioSourceConfigurations:
                        message = OnvifMessages.Media.OnvifGetAudioSourceConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAnalyticsConfigurations:
                        message = OnvifMessages.Media.OnvifGetAnalyticsConfiguration.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetProfiles:
                        message = OnvifMessages.Media.OnvifGetProfiles.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetProfilesv2:
                        message = OnvifMessages.Media.OnvifGetProfilesv2.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetRules:
                        message = OnvifMessages.Media.OnvifGetRules.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoSources:
                        message = OnvifMessages.Media.OnvifGetVideoSources.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoSourceConfigurations:
                        message = OnvifMessages.Media.OnvifGetVideoSourceConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetServiceCapabilitiesMedia:
                        message = OnvifMessages.Media.OnvifGetServiceCapabilities.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetSnapshotUri:
                        message = OnvifMessages.Media.OnvifGetSnapshotUri.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetStreamUri:
                        message = OnvifMessages.Media.OnvifGetStreamUri.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetSupportedRules:
                        message = OnvifMessages.Media.OnvifGetSupportedRules.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoAnalyticsConfigurations:
                        message = OnvifMessages.Media.OnvifGetVideoAnalyticsConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.AbsoluteMove:
                        message = OnvifMessages.PTZ.OnvifAbsoluteMove.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.ContinuousMove:
                        message = OnvifMessages.PTZ.OnvifContinuousMove.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetConfigurations:
                        message = OnvifMessages.PTZ.OnvifGetConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetNode:
                        message = OnvifMessages.PTZ.OnvifGetNode.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetNodes:
                        message = OnvifMessages.PTZ.OnvifGetNodes.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetPresets:
                        message = OnvifMessages.PTZ.OnvifGetPresets.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetPresetTours:
                        message = OnvifMessages.PTZ.OnvifGetPresetTours.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetServiceCapabilitesPTZ:
                        message = OnvifMessages.PTZ.OnvifGetServiceCapabilities.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetStatus:
                        message = OnvifMessages.PTZ.OnvifGetStatus.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GotoHomePosition:
                        message = OnvifMessages.PTZ.OnvifGotoHomePosition.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GotoPreset:
                        message = OnvifMessages.PTZ.OnvifGotoPreset.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.RelativeMove:
                        message = OnvifMessages.PTZ.OnvifRelativeMove.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.RemovePreset:
                        message = OnvifMessages.PTZ.OnvifRemovePreset.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SendAuxiliaryCommandPTZ:
                        message = OnvifMessages.PTZ.OnvifSendAuxiliaryCommand.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SetPreset:
                        message = OnvifMessages.PTZ.OnvifSetPreset.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.Stop:
                        message = OnvifMessages.PTZ.OnvifStop.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioEncoderConfiguration:
                        message = OnvifMessages.Media.OnvifGetAudioEncoderConfiguration.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioEncoderConfigurations:
                        message = OnvifMessages.Media.OnvifGetAudioEncoderConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioEncoderConfigurationOptions:
                        message = OnvifMessages.Media.OnvifGetAudioEncoderConfigurationOptions.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioDecoderConfigurationOptions:
                        message = OnvifMessages.Media.OnvifGetAudioDecoderConfigurationOptions.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetAudioOutputConfigurations:
                        message = OnvifMessages.Media.OnvifGetAudioOutputConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoEncoderConfigurations:
                        message = OnvifMessages.Media.OnvifGetVideoEncoderConfigurations.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoEncoderConfiguration:
                        message = OnvifMessages.Media.OnvifGetVideoEncoderConfiguration.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.GetVideoEncoderConfigurationOptions:
                        message = OnvifMessages.Media.OnvifGetVideoEncoderConfigurationOptions.CreateObject(logger, rawMessage);
                        break;
                    case OnvifMessageType.SetVideoEncoderConfiguration:
                        message = OnvifMessages.Media.OnvifSetVideoEncoderConfiguration.CreateObject(logger, rawMessage);
                        break;
                    default:
                        // Gives the same env:Sender / ter:UnknownAction fault as an unmatched
                        // action, so a caller cannot tell a mapped-but-unhandled action from an
                        // unknown one.
                        message = new SoapError("env:Sender", "ter:UnknownAction", "Unknown Action", "An unknown action is specified.");
                        break;
                }
            }
            else
            {
                message = new SoapError("env:Sender", "ter:UnknownAction", "Unknown Action", "An unknown action is specified.");
            }
            // This method never builds null itself; null reaches the caller only when a subclass
            // CreateObject returns it.
            return message;
        }

        #endregion Public Methods

        #region Static Protected Methods

        /// <returns>NULL if error occurs or timeout is reached.</returns>
        protected static string GetWebResponse(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper,
            Uri url, OnvifMessage onvifMessage, out OnvifCommunicationError errorCode, int timeout = 30, bool logWarning = true)
        {
            // Only the helper and the message are checked here. Logger and url are checked in
            // GetResponseInternal, where a null logger throws even though the warning below uses
            // null-conditional access.
            if (cancellationTokenHelper == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenHelper));
            }

            if (onvifMessage == null)
            {
                throw new ArgumentNullException(nameof(onvifMessage));
            }

            // The same timeout value goes to the helper for the token and is used below, in
            // seconds, for the slow-response threshold. The token goes back to the helper after
            // the call.
            CancellationTokenSource cancelTokenSrc = cancellationTokenHelper.GetToken(timeout);
            // Times the whole blocking request, body read included, for the warning below.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Blocks the calling thread until the response is read, the token cancels, or an error
            // is mapped into errorCode.
            string message = GetResponseInternal(logger, url, onvifMessage, cancelTokenSrc, out errorCode);
            sw.Stop();

            cancellationTokenHelper.ReleaseToken(cancelTokenSrc);
            // Slow calls are logged only when a body came back, since failures are already logged
            // in GetResponseInternal. A non-null message also proves the type is in
            // MessageTypeToSoap, so the indexer in the warning cannot throw.
            if (logWarning && message != null)
            {
                // Integer division: the default 30 gives a threshold of 30 / 2 + 1 = 16 seconds,
                // and 5 gives 5 / 2 + 1 = 3.
                if (sw.Elapsed.TotalSeconds > (timeout / 2 + 1))
                {
                    logger?.LogWarning("ONVIF url \"{0}\". Response for action {1} took more than {2}s: {3}", url,
                    MessageTypeToSoap[onvifMessage.MessageType], (timeout / 2 + 1), sw.Elapsed);
                }
            }
            // Null whenever GetResponseInternal returned null; errorCode then gives the reason or
            // stays Unknown.
            return message;
        }

        /// <summary>
        /// Same flow and slow-call warning as GetWebResponse, but the communication error is
        /// discarded, so callers see only a string or null.
        /// </summary>
        protected static string GetWebResponseOLD(OnvifLogger logger, ICancellationTokenHelper cancellationTokenHelper,
           Uri url, OnvifMessage onvifMessage, int timeout = 30, bool logWarning = true)
        {
            if (cancellationTokenHelper == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenHelper));
            }

            if (onvifMessage == null)
            {
                throw new ArgumentNullException(nameof(onvifMessage));
            }

            CancellationTokenSource cancelTokenSrc = cancellationTokenHelper.GetToken(timeout);
            OnvifCommunicationError error;
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            string message = GetResponseInternal(logger, url, onvifMessage, cancelTokenSrc, out error);
            sw.Stop();

            cancellationTokenHelper.ReleaseToken(cancelTokenSrc);
            if (logWarning && message != null)
            {
                if (sw.Elapsed.TotalSeconds > (timeout / 2 + 1))
                {
                    logger?.LogWarning("ONVIF url \"{0}\". Response for action {1} took more than {2}s: {3}", url,
                    MessageTypeToSoap[onvifMessage.MessageType], (timeout / 2 + 1), sw.Elapsed);
                }
            }
            return message;
        }

        /// <returns>Deserialized object. NULL if parsing error occurs.</returns>
        protected static object CreateObject(OnvifLogger logger, Type objectType, string rawstring)
        {
            // The logger is required even for empty input, because this check runs before the
            // empty check.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            object resultObject = null;
            // Null or empty text returns null without creating a serializer or writing a log
            // entry.
            if (!string.IsNullOrEmpty(rawstring))
            {
                // A new XmlSerializer is built on each call. Its constructor sits outside the try,
                // so a type XmlSerializer cannot handle throws to the caller.
                XmlSerializer serializer = new XmlSerializer(objectType);
                using (TextReader reader = new StringReader(rawstring))
                {
                    try
                    {
                        // Deserialize needs the root element to match objectType's XML root name
                        // and namespace. A mismatch or malformed XML surfaces as
                        // InvalidOperationException.
                        resultObject = serializer.Deserialize(reader);
                    }
                    catch (InvalidOperationException ioe)
                    {
                        // Parse failures are logged as warnings, and the method returns null.
                        logger.LogWarning("OnvifMessage.CreateObject InvalidOperationException: {0}", ioe);
                    }
                    catch (Exception e)
                    {
                        // Any other exception is logged only at debug level and also leads to
                        // null.
                        logger.LogDebug("OnvifMessage.CreateObject Exception: {0}", e);
                    }
                }
            }
            return resultObject;
        }

        protected static string CreateString(Type objectType, object objectToSerialize)
        {
            // Null input throws. Every other failure, the serializer constructor included, is
            // caught and turns into a null return.
            if (objectToSerialize == null)
            {
                throw new ArgumentNullException(nameof(objectToSerialize));
            }
            string result = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(objectType);
                using (StringWriter sww = new StringWriter())
                {
                    // Fixed prefixes make XmlSerializer write elements in these namespaces with
                    // the ONVIF and SOAP short names (env, tt, tds, tptz and so on) instead of
                    // generated ones.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("ter", OnvifErrorNameSpace);
                    ns.Add("enc", SoapEncodingNameSpace);
                    ns.Add("env", SoapEnvelopeNameSpace);
                    ns.Add("tptz", PtzServiceNamespace);
                    ns.Add("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                    ns.Add("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
                    ns.Add("tds", DeviceServiceNamespace);
                    ns.Add("tev", EventServiceNamespace);
                    ns.Add("wsnt", "http://docs.oasis-open.org/wsn/b-2");
                    ns.Add("wstop", "http://docs.oasis-open.org/wsn/t-1");
                    ns.Add("tns1", "http://www.onvif.org/ver10/topics");
                    ns.Add("tt", "http://www.onvif.org/ver10/schema");
                    ns.Add("wsa", "http://www.w3.org/2005/08/addressing");

                    serializer.Serialize(sww, objectToSerialize, ns);
                    result = sww.ToString();
                }
            }
            catch (Exception)
            {
                // to handle unknown object
            }
            // Null when serialization threw, which GetResponseInternal treats as nothing to send.
            return result;
        }

        /// <summary>
        /// Sends one SOAP request synchronously and returns the response body, or null. error
        /// starts as Unknown and changes only on the paths below. Some paths set nothing: GetString
        /// returned null, a 2xx reply had a blank body, or an exception text matched none of the
        /// phrases. Those paths return null with Unknown.
        /// </summary>
        private static string GetResponseInternal(OnvifLogger logger, Uri url, OnvifMessage onvifMessage,
            CancellationTokenSource cancellationTokenSrc, out OnvifCommunicationError error)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (null == url)
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (onvifMessage == null)
            {
                throw new ArgumentNullException(nameof(onvifMessage));
            }
            if (cancellationTokenSrc == null)
            {
                throw new ArgumentNullException(nameof(cancellationTokenSrc));
            }

            error = OnvifCommunicationError.Unknown;
            string messageAsString = null;
            // Checked first because the header needs the action URI; types without one never reach
            // the network.
            if (MessageTypeToSoap.ContainsKey(onvifMessage.MessageType))
            {
                // GetString runs before any request object exists, and a null result skips the
                // HTTP call entirely.
                string request = onvifMessage.GetString();
                if (request != null)
                {
                    // A fresh request and content are built for each call and disposed when the
                    // call ends.
                    using (HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, url.ToString()))
                    {
                        // The action URI travels in the X-SOAPAction header only; the content type
                        // gets no action parameter.
                        httpRequest.Headers.Add(SoapActionHeader, MessageTypeToSoap[onvifMessage.MessageType]);
                        httpRequest.Content = new StringContent(request, Encoding.UTF8, ContentType);
                        try
                        {
                            // .Result blocks until the response and its body are buffered or the
                            // token cancels. Failures from the task come out wrapped in
                            // AggregateException and are handled by the catch below; other
                            // exception types are not caught here.
                            using (HttpResponseMessage httpResponse = m_httpClient.SendAsync(httpRequest, cancellationTokenSrc.Token).Result)
                            {
                                // The read and its Wait sit inside the try, so a failed read also
                                // surfaces as AggregateException.
                                Task<string> stringResult = httpResponse.Content.ReadAsStringAsync();
                                // Wait returns false after READASSTRINGASYNCTIMEOUT milliseconds
                                // without cancelling the read, and the response is then disposed
                                // by its using block.
                                if (stringResult.Wait(READASSTRINGASYNCTIMEOUT))
                                {
                                    // Only 2xx bodies become the return value; error bodies are
                                    // parsed as SOAP faults.
                                    if (httpResponse.IsSuccessStatusCode)
                                    {
                                        if (!string.IsNullOrWhiteSpace(stringResult.Result))
                                        {
                                            error = OnvifCommunicationError.NoError;
                                            // remove attributes like xsi:type="tt:IntRange"
                                            // these are not allowed with Assembler2XML.XMLPAthElement.XMLATtribute
                                            // (PathAttributeName and PathAttributeValue). Use PathElementValue instead.
                                            messageAsString = Regex.Replace(stringResult.Result, " xsi:type=\".+?\"", string.Empty);
                                        }
                                    }
                                    else
                                    {
                                        // A non-2xx reply is parsed as a SOAP fault. If that
                                        // yields nothing, the outcome is a plain HttpError, logged
                                        // with the status code.
                                        SoapError response = SoapError.CreateObject(logger, stringResult.Result);
                                        if (response != null)
                                        {
                                            // Fault subcodes collapse into broader
                                            // OnvifCommunicationError values, and any subcode not
                                            // listed falls to SoapError.
                                            switch (response.FaultSubCode)
                                            {
                                                case SoapError.SoapFaultSubCode.UnknownAction:
                                                case SoapError.SoapFaultSubCode.ActionNotSupported:
                                                case SoapError.SoapFaultSubCode.Action:
                                                    error = OnvifCommunicationError.ActionError;
                                                    break;
                                                case SoapError.SoapFaultSubCode.NotAuthorized:
                                                    error = OnvifCommunicationError.AuthorizationFailure;
                                                    break;
                                                case SoapError.SoapFaultSubCode.OutofMemory:
                                                case SoapError.SoapFaultSubCode.CriticalError:
                                                    error = OnvifCommunicationError.RemoteDeviceError;
                                                    break;
                                                case SoapError.SoapFaultSubCode.Unknown:
                                                default:
                                                    error = OnvifCommunicationError.SoapError;
                                                    break;
                                            }
                                            // messageAsString stays null on every fault path, so
                                            // the caller gets null together with the mapped error.
                                            logger?.LogWarning("OnvifMessage.GetResponseInternal [{0}] {1} {2} \"{3}\"",
                                                onvifMessage.MessageType, response.FaultCode, response.FaultSubCode,
                                                response.FaultReason);
                                        }
                                        else
                                        {
                                            error = OnvifCommunicationError.HttpError;
                                            logger?.LogWarning("OnvifMessage.GetResponseInternal [{0}] HttpError: {1}",
                                                onvifMessage.MessageType, httpResponse.StatusCode);
                                        }
                                    }
                                }
                                else
                                {
                                    // The status code is not examined on this path: a slow body
                                    // read is reported as ReaderTimeout whatever the status was.
                                    error = OnvifCommunicationError.ReaderTimeout;
                                    logger?.LogWarning("OnvifMessage.GetWebResponse ReadAsStringAsync timeout for action \"{0}\"",
                                        MessageTypeToSoap[onvifMessage.MessageType]);
                                }
                            }
                        }
                        catch (AggregateException ae)
                        {
                            // The cause is found by searching the inner exception's full ToString
                            // text, nested exceptions and stack included, for fixed phrases. Text
                            // in any other wording leaves error at Unknown.
                            if (ae.InnerException != null)
                            {
                                if (ae.InnerException.ToString().Contains("No connection could be made because the target machine actively refused it", StringComparison.OrdinalIgnoreCase))
                                {
                                    error = OnvifCommunicationError.ConnectionRefused;
                                }
                                else if (ae.InnerException.ToString().Contains("A connection attempt failed because the connected party did not properly respond after a period of time", StringComparison.OrdinalIgnoreCase))
                                {
                                    error = OnvifCommunicationError.MessageTimeout;
                                }
                                else if (ae.InnerException.ToString().Contains("A task was cancel", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Matches the start of the task-cancellation message, which
                                    // appears when the token from the helper is cancelled during
                                    // SendAsync.
                                    error = OnvifCommunicationError.MessageCanceled;
                                }
                            }
                            // Logs only the mapped error value, not the exception text.
                            logger?.LogWarning("OnvifMessage.GetResponseInternal AggExc: {0}", error);
                        }
                    }
                }
            }
            else
            {
                // Reached for any type without an action URI, such as most response members, and
                // logged as an error rather than a warning.
                error = OnvifCommunicationError.UnknownMessageType;
                logger?.LogError("OnvifMessage.GetResponseInternal unknown messageType {0}", onvifMessage.MessageType);
            }
            return messageAsString;
        }

        #endregion Static Protected Methods

        #region Public Properties

        /// <summary>
        /// Read-only view of the type fixed in the constructor. It is the key into
        /// MessageTypeToSoap when sending and in log text.
        /// </summary>
        public OnvifMessageType MessageType
        {
            get
            {
                return m_messageType;
            }
        }

        #endregion Public Properties
    }
}
