/*
 * Manages one ONVIF camera through ONVIF service requests. A reconnect timer keeps calling
 * GetOnvifCapabilities until it succeeds; that call reads the camera clock offset, I/O tokens,
 * service addresses, profiles, PTZ data and event topics, then opens a pull-point subscription.
 * Two threads share a blocking queue: one pulls notification batches from the camera, and the
 * other turns them into OnvifTriggerChanged and OnvifSingleShotFired events. While connected, a
 * second timer checks the clock as a heartbeat, re-reads presets and triggers, and raises
 * ConfigurationChanged when they differ. A failed pull or heartbeat runs OnCameraDisconnected,
 * which clears per-connection state and rearms the reconnect timer; m_locker serializes this
 * shared state between Initialize and Shutdown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Events;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.Media;
using Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ;


namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Class that connects to an Onvif camera accessing most of the commands of the camera.
    /// For example PTZ, changing resolution, etc. etc.
    /// </summary>
    /// <remarks>
    /// There is functionality for RTSP streaming but not supported at the moment.
    /// </remarks>
    public class OnvifCamera : IDisposable
    {
        /// <summary>
        /// Single lock shared by the timer callbacks, the event-handling thread and the public
        /// accessors. It guards the triggers, presets, timers and pull-point teardown. It is held
        /// across network calls in the reconnect and configuration-check paths, so those two paths
        /// wait for each other.
        /// </summary>
        private readonly object m_locker = new object();
        /// <summary>
        /// Logger owned by this instance and passed to every message send. Its LoggingChanged event
        /// is forwarded as OnvifLogging between Initialize and Shutdown.
        /// </summary>
        private readonly OnvifLogger m_logger = new OnvifLogger();
        /// <summary>
        /// Stays "Unknown" until a successful device-information read formats manufacturer, model,
        /// firmware, hardware id and serial number into it. A disconnect does not reset it.
        /// </summary>
        private string m_cameraInformation = "Unknown";
        /// <summary>
        /// Local UTC minus the camera's UTC, refreshed on each connect and heartbeat and passed to
        /// every OnvifAuthentication.Authenticate call. Example: local 12:00:05 UTC against a
        /// camera at 12:00:00 gives +5 s. It is zero until the first successful date/time read, and
        /// TestConnection uses it as it stands.
        /// </summary>
        private TimeSpan m_camTimeDiff = TimeSpan.Zero;

        /// <summary>
        /// Media profiles from the last successful GetProfiles. Its keys are exposed as
        /// MediaProfiles and are passed as profile tokens when each profile's stream URI is logged.
        /// </summary>
        private IDictionary<string, string> m_medProfiles = new Dictionary<string, string>();
        private IDictionary<string, Uri> m_streamUris = new Dictionary<string, Uri>();

        /// <summary>
        /// Maps each display name to its preset token and is rebuilt by GetPresets with names like
        /// "Pos1" or "Pos2: Door". GotoPreset resolves a name through it, and the configuration
        /// check replaces it when the camera's presets differ.
        /// </summary>
        private Dictionary<string, string> m_presets = new Dictionary<string, string>();
        /// <summary>
        /// Auxiliary commands from the device service capabilities. It is only replaced when that
        /// call answers, so an earlier list survives a failed read.
        /// </summary>
        private List<string> m_auxiliaryCommands = new List<string>();

        /// <summary>
        /// Auxiliary commands of the first PTZ node, compared against a fresh read on every
        /// configuration check.
        /// </summary>
        private List<string> m_ptzAuxiliaryCommands = new List<string>();

        /// <summary>
        /// Maps each trigger name to a pair of item names and ONVIF data type. Items can be short
        /// topic names for the static triggers, input or relay tokens, IVA sub-topics, or analytics
        /// rule names. The event thread matches incoming notifications against this table.
        /// </summary>
        private Dictionary<string, Tuple<List<string>, string>> m_onvifTriggers = new Dictionary<string, Tuple<List<string>, string>>();

        /// <summary>
        /// Analytics configuration tokens from the media service. For each one, GetConfiguredEvents
        /// queries the supported rules and the configured rules.
        /// </summary>
        private List<string> m_videoAnalyticsTokens = new List<string>();
        
        // Relays
        private List<string> m_relayTokens = new List<string>();

        /// <summary>
        /// Digital input tokens. This list object itself becomes the item list of the
        /// DigitalInputActivated trigger.
        /// </summary>
        private List<string> m_digitalInputTokens = new List<string>();

        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose does nothing.
        /// </summary>
        private bool m_bDisposed;
        /// <summary>
        /// Name from the constructor. It labels every trigger event, connection event and forwarded
        /// log line.
        /// </summary>
        private readonly string m_configureName;
        private readonly OnvifConnectionProperties m_connectionProperties;
        /// <summary>
        /// True between Initialize and Shutdown. The reconnect callback only tries to connect while
        /// it is set, and Initialize does nothing while it is set.
        /// </summary>
        private bool m_bInitialized;

        // Timers
        private System.Threading.Timer m_reconnectTimer;

        /// <summary>
        /// Heartbeat and configuration re-read timer. It is created disabled, started with a random
        /// period after a successful connect, and stopped at the start of each of its callbacks.
        /// </summary>
        private System.Threading.Timer m_configurationChangedTimer;

        // state for the pull point subscription.
        private bool m_pullPointRunning;

        /// <summary>
        /// Subscription endpoint returned by CreatePullPointSubscription. Non-null means a
        /// subscription and its two threads exist, which is what Shutdown and OnCameraDisconnected
        /// test before tearing them down.
        /// </summary>
        private Uri m_pullPointSubscriptionReferenceAddress;
        /// <summary>
        /// Sent with every pull request and with the unsubscribe request for this subscription.
        /// </summary>
        private string m_pullPointSubscriptionReferenceId;
        /// <summary>
        /// Thread running ExecuteGetPullPointMessages, the producer side of m_eventsQueue.
        /// </summary>
        private Thread m_pullPointThread;
        /// <summary>
        /// Thread running ExeHandleEvents, the consumer side of m_eventsQueue.
        /// </summary>
        private Thread m_eventHandlingThread;
        /// <summary>
        /// Hands pulled batches from the pulling thread to the handling thread, so event
        /// subscribers do not delay the next pull request. On teardown it is completed and
        /// disposed, which makes a blocked Take throw so the consumer can leave its loop.
        /// </summary>
        private BlockingCollection<OnvifPullMessagesResponse> m_eventsQueue;

#pragma warning disable IDE0044
        /// <summary>
        /// Snapshot URL of the first media profile. It is only set when useAllOptions was
        /// requested, and GetSnapShot returns null while it is null.
        /// </summary>
        private Uri m_snapShotUri;
        /// <summary>
        /// Stream URL of the first media profile, set under the same useAllOptions condition and
        /// exposed as StreamUri.
        /// </summary>
        private Uri m_streamUri;
#pragma warning restore IDE0044

        /// <summary>
        /// Shared by every request this instance sends. ReleaseAllTokens is called on shutdown and
        /// on disconnect, and the helper is disposed together with the camera.
        /// </summary>
        private readonly CancellationTokenHelper m_cancellationTokenHelper = new ();

        /// <summary>
        /// When present, it is unsubscribed, shut down and disposed on both shutdown and
        /// disconnect.
        /// </summary>
        private OnvifMessages.RtpClient m_rtpClient;

        // addresses to service of the device.
        private Uri m_eventServiceAddress;

        /// <summary>
        /// Media service address from GetServices. It is null before connecting and after a
        /// disconnect, and media-dependent steps skip themselves while it is null.
        /// </summary>
        private Uri m_MediaServiceAddress;
        /// <summary>
        /// PTZ service address from GetServices, cleared on disconnect. The configuration check
        /// only refreshes PTZ data when both this and the media address are set.
        /// </summary>
        private Uri m_PTZServiceAddress;

        // Default tokens
        private string m_profileTokenZero;

        /// <summary>
        /// Token of the first PTZ node returned by GetNodes, used to read node options such as home
        /// support.
        /// </summary>
        private string m_ptzTokenZero;
        /// <summary>
        /// Taken from the first PTZ node's options and reset to false on disconnect.
        /// </summary>
        private bool m_bHomeSupported;
        /// <summary>
        /// Enables extra reads at connect time: scopes, the main stream and snapshot URIs, every
        /// profile's stream URI, and audio outputs and sources. Most of these results are only
        /// logged.
        /// </summary>
        private readonly bool m_bUseAllOptions = false;

        /// <summary>
        /// Last error reported to CameraConnected subscribers. A failed reconnect raises the event
        /// again only when its error code differs from this one.
        /// </summary>
        private OnvifCommunicationError m_communicationError;

        /// <summary>
        /// Period in milliseconds passed with every reconnect timer schedule. The callback stops
        /// the timer on entry and sets the next due time itself.
        /// </summary>
        private const int ReconnectTimeout = 60000;

        #region Constants.

        /// <summary>
        /// Timeout for the HTTP requests on the assumption that we are communicating on the same
        /// network and that is mean response times of not more than 30 seconds.
        /// </summary>
        public const int MessageTimeOut = 30;

        // Basic motion detection
        public const string EVENT_MOTION_ALARM = "MotionAlarm";

        /// <summary>
        /// Each EVENT_* name pairs with a *_TOPIC string. The topic is what the camera reports, and
        /// the name is the item reported under the static trigger through BooleanTopics or
        /// FloatTopics.
        /// </summary>
        public const string EVENT_MOTION_ALARM_TOPIC = "tns1:VideoSource/MotionAlarm";

        // global scene change
        public const string EVENT_GLOBAL_SCENE_CHANGE = "GlobalSceneChange";

        /// <summary>
        /// The AnalyticsService, ImagingService and RecordingService topics each get their own item
        /// name, so the static boolean trigger can report them separately.
        /// </summary>
        public const string EVENT_GLOBAL_SCENE_CHANGE_TOPIC = "tns1:VideoSource/GlobalSceneChange/AnalyticsService";

        // Image too bright
        public const string EVENT_IMAGE_TOO_BRIGHT = "ImageTooBright";

        public const string EVENT_IMAGE_TOO_BRIGHT_TOPIC = "tns1:VideoSource/ImageTooBright/AnalyticsService";

        // Image too dark
        public const string EVENT_IMAGE_TOO_DARK = "ImageTooDark";

        public const string EVENT_IMAGE_TOO_DARK_TOPIC = "tns1:VideoSource/ImageTooDark/AnalyticsService";

        // Image too blurry
        public const string EVENT_IMAGE_TOO_BLURRY = "ImageTooBlurry";

        public const string EVENT_IMAGE_TOO_BLURRY_TOPIC = "tns1:VideoSource/ImageTooBlurry/AnalyticsService";

        // global scene change ImagingService
        public const string EVENT_GLOBAL_SCENE_CHANGE_IM = "GlobalSceneChangeImagingService";

        public const string EVENT_GLOBAL_SCENE_CHANGE_IM_TOPIC = "tns1:VideoSource/GlobalSceneChange/ImagingService";

        // Image too bright ImagingService
        public const string EVENT_IMAGE_TOO_BRIGHT_IM = "ImageTooBrightImagingService";

        public const string EVENT_IMAGE_TOO_BRIGHT_IM_TOPIC = "tns1:VideoSource/ImageTooBright/ImagingService";

        // Image too dark ImagingService
        public const string EVENT_IMAGE_TOO_DARK_IM = "ImageTooDarkImagingService";

        public const string EVENT_IMAGE_TOO_DARK_IM_TOPIC = "tns1:VideoSource/ImageTooDark/ImagingService";

        // Image too blurry ImagingService
        public const string EVENT_IMAGE_TOO_BLURRY_IM = "ImageTooBlurryImagingService";

        public const string EVENT_IMAGE_TOO_BLURRY_IM_TOPIC = "tns1:VideoSource/ImageTooBlurry/ImagingService";

        // global scene change RecordingService
        public const string EVENT_GLOBAL_SCENE_CHANGE_RS = "GlobalSceneChangeRecordingService";

        public const string EVENT_GLOBAL_SCENE_CHANGE_RS_TOPIC = "tns1:VideoSource/GlobalSceneChange/RecordingService";

        // Image too bright RecordingService
        public const string EVENT_IMAGE_TOO_BRIGHT_RS = "ImageTooBrightRecordingService";

        public const string EVENT_IMAGE_TOO_BRIGHT_RS_TOPIC = "tns1:VideoSource/ImageTooBright/RecordingService";

        // Image too dark RecordingService
        public const string EVENT_IMAGE_TOO_DARK_RS = "ImageTooDarkRecordingService";

        public const string EVENT_IMAGE_TOO_DARK_RS_TOPIC = "tns1:VideoSource/ImageTooDark/RecordingService";

        // Image too blurry RecordingService
        public const string EVENT_IMAGE_TOO_BLURRY_RS = "ImageTooBlurryRecordingService";

        public const string EVENT_IMAGE_TOO_BLURRY_RS_TOPIC = "tns1:VideoSource/ImageTooBlurry/RecordingService";

        // Processor usage
        public const string EVENT_PROCESSOR_USAGE = "ProcessorUsage";

        /// <summary>
        /// The only float topic. Its notification state is forwarded as received, without
        /// conversion.
        /// </summary>
        public const string EVENT_PROCESSOR_USAGE_TOPIC = "tns1:Monitoring/ProcessorUsage";

        // SignalLoss
        public const string EVENT_SIGNAL_LOSS = "SignalLoss";

        public const string EVENT_SIGNAL_LOSS_TOPIC = "tns1:VideoSource/SignalLoss/AnalyticsService";

        // Relay
        public const string RELAY_TOPIC = "tns1:Device/Trigger/Relay";

        // DigitalInput
        public const string DIGITALINPUT_TOPIC = "tns1:Device/Trigger/DigitalInput";

        // StorageFailure
        public const string EVENT_STORAGE_FAILURE = "StorageFailure";

        /// <summary>
        /// Sits under a Device topic rather than VideoSource but is still treated as a boolean
        /// static-trigger item.
        /// </summary>
        public const string EVENT_STORAGE_FAILURE_TOPIC = "tns1:Device/HardwareFailure/StorageFailure";

        // static trigger names
        private const string STATIC_BOOL_TRIGGER = "StaticBoolTrigger";

        /// <summary>
        /// Every recognized float topic is reported under this single trigger, just as boolean
        /// topics are grouped under STATIC_BOOL_TRIGGER.
        /// </summary>
        private const string STATIC_FLOAT_TRIGGER = "StaticFloatTrigger";

        /// <summary>
        /// Trigger whose items are digital input tokens. Its state comes from notifications on
        /// DIGITALINPUT_TOPIC.
        /// </summary>
        private const string DIGITAL_INPUT_TRIGGER = "DigitalInputActivated";

        /// <summary>
        /// Trigger whose items are relay output tokens. A relay notification's state maps to True
        /// only when it is exactly "active".
        /// </summary>
        private const string RELAY_OUTPUT_TRIGGER = "RelayOutputActivated";

        // define boolean topics
        private static readonly Dictionary<string, string> BooleanTopics = new Dictionary<string, string>
        {
            { EVENT_MOTION_ALARM_TOPIC, EVENT_MOTION_ALARM },
            { EVENT_GLOBAL_SCENE_CHANGE_TOPIC, EVENT_GLOBAL_SCENE_CHANGE },
            { EVENT_IMAGE_TOO_BRIGHT_TOPIC, EVENT_IMAGE_TOO_BRIGHT },
            { EVENT_IMAGE_TOO_DARK_TOPIC, EVENT_IMAGE_TOO_DARK },
            { EVENT_IMAGE_TOO_BLURRY_TOPIC, EVENT_IMAGE_TOO_BLURRY },
            { EVENT_GLOBAL_SCENE_CHANGE_IM_TOPIC, EVENT_GLOBAL_SCENE_CHANGE_IM },
            { EVENT_IMAGE_TOO_BRIGHT_IM_TOPIC, EVENT_IMAGE_TOO_BRIGHT_IM },
            { EVENT_IMAGE_TOO_DARK_IM_TOPIC, EVENT_IMAGE_TOO_DARK_IM },
            { EVENT_IMAGE_TOO_BLURRY_IM_TOPIC, EVENT_IMAGE_TOO_BLURRY_IM },
            { EVENT_GLOBAL_SCENE_CHANGE_RS_TOPIC, EVENT_GLOBAL_SCENE_CHANGE_RS },
            { EVENT_IMAGE_TOO_BRIGHT_RS_TOPIC, EVENT_IMAGE_TOO_BRIGHT_RS },
            { EVENT_IMAGE_TOO_DARK_RS_TOPIC, EVENT_IMAGE_TOO_DARK_RS },
            { EVENT_IMAGE_TOO_BLURRY_RS_TOPIC, EVENT_IMAGE_TOO_BLURRY_RS },
            { EVENT_STORAGE_FAILURE_TOPIC, EVENT_STORAGE_FAILURE },
            { EVENT_SIGNAL_LOSS_TOPIC, EVENT_SIGNAL_LOSS }
        };

        /// <summary>
        /// Topics whose data is a float; used for the same lookups as BooleanTopics.
        /// </summary>
        private static readonly Dictionary<string, string> FloatTopics = new Dictionary<string, string>
        {
            { EVENT_PROCESSOR_USAGE_TOPIC, EVENT_PROCESSOR_USAGE }
        };

        /// <summary>
        /// Name of the Source simple item that carries the relay token in relay notifications.
        /// </summary>
        public const string RELAY_TOKEN_NAME = "RelayToken";
        /// <summary>
        /// Logical relay states sent by ActivateRelayOutput and DeactivateRelayOutput, and compared
        /// against relay notifications.
        /// </summary>
        public const string RELAY_ACTIVE_STATE = "active";
        public const string RELAY_INACTIVE_STATE = "inactive";

        /// <summary>
        /// Name of the Source simple item that carries the input token in digital input
        /// notifications.
        /// </summary>
        public const string DIGITALINPUT_TOKEN_NAME = "InputToken";

        // the relevant event types.
        public const string ONVIF_BOOLEAN_TYPE = "boolean";

        /// <summary>
        /// The NS_ forms match namespace-prefixed XML type names by suffix, so "xs:boolean" or
        /// "tt:boolean" ends with ":boolean". The plain forms match unprefixed type names exactly.
        /// </summary>
        public const string NS_ONVIF_BOOLEAN_TYPE = ":boolean";
        public const string ONVIF_INT_TYPE = "int";
        public const string NS_ONVIF_INT_TYPE = ":int";
        public const string ONVIF_INTEGER_TYPE = "integer";
        public const string NS_ONVIF_INTEGER_TYPE = ":integer";
        public const string ONVIF_FLOAT_TYPE = "float";
        public const string NS_ONVIF_FLOAT_TYPE = ":float";
        /// <summary>
        /// Marks analytics rules whose data type is not boolean, int, integer or float. Their
        /// notifications are raised as single shots carrying a timestamp.
        /// </summary>
        public const string ONVIF_NO_TYPE = "xs:no_type";
        /// <summary>
        /// Timeout passed to the test and hostname requests, in the same unit as MessageTimeOut.
        /// </summary>
        private const int TestConnectionTimout = 5;

        /// <summary>
        /// Timeout for the unsubscribe request during teardown, kept short so shutdown and
        /// disconnect are not held up by an unreachable camera.
        /// </summary>
        private const int UnsubscribeTimeout = 1;

        /// <summary>
        /// Lower and upper bounds, in milliseconds, of the random configuration-check period.
        /// </summary>
        private const int MinConfigCheckWait = 30000;

        private const int MaxConfigCheckWait = 90000;

        /// <summary>
        /// Join timeout in milliseconds for the event-handling thread when disconnecting.
        /// </summary>
        private const int ConnectionMinimumWaitTime = 1000;

        private const int ConnectionStartupTime = 60000;

        /// <summary>
        /// Bounds, in milliseconds, of the random delay before a reconnect attempt after a failure
        /// or disconnect.
        /// </summary>
        private const int MinReconnectWait = 30000;

        private const int MaxReconnectWait = 90000;

        /// <summary>
        /// Draws from a new Random on every access and returns a value in [30000, 90000) ms, since
        /// Random.Next excludes the upper bound. So the due time and the period passed in one
        /// Change call usually differ.
        /// </summary>
        private static int CheckNextConfigChangeTimeout => new Random().Next(MinConfigCheckWait, MaxConfigCheckWait);

        /// <summary>
        /// ISO 8601 duration of 60 seconds. It is sent when creating the subscription and again
        /// with every pull request.
        /// </summary>
        private const string PullPointDefaultRenewTime = "PT60S";

        /// <summary>
        /// Same [30000, 90000) ms range, used as the delay before the next reconnect attempt. The
        /// randomness spreads out attempts by several instances that fail at the same time.
        /// </summary>
        private static int NextConnectTime => new Random().Next(MinReconnectWait, MaxReconnectWait);

        #endregion Constants.

        #region Properties

        /// <summary>
        /// Model information of the camera (manufacturer, model, firmware, hardware id and serial number).
        /// </summary>
        public string Information => m_cameraInformation;

        /// <summary>
        /// Uri used to retrieve Stream from the Onvif device.
        /// </summary>
        public Uri StreamUri => m_streamUri;

        /// <summary>
        /// The name of the device. This is based on the device name in ControlCenter.
        /// </summary>
        public string Name => m_configureName;

        /// <summary>
        /// The url, username and password.
        /// </summary>
        public OnvifConnectionProperties ConnectionProperties => m_connectionProperties;

        /// <summary>
        /// True if we are succesfully connected to the ONVIF device. False otherwise.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// True if the camera supports home position going to the home position.
        /// </summary>
        public bool HomePositionSupported => m_bHomeSupported;

        /// <summary>
        /// Available presets for the camera. Empty when no PTZ is supported.
        /// </summary>
        public List<string> PTZPresets => m_presets == null ? new List<string>() : new List<string>(m_presets.Keys);

        /// <summary>
        /// Supported auxilary commands.
        /// </summary>
        public List<string> AuxiliaryCommands => new (m_auxiliaryCommands);

        public Dictionary<string, Tuple<List<string>, string>> OnvifTriggers
        {
            get
            {
                // Deep copy taken under m_locker, with each item list copied too. Callers can
                // enumerate or change the result while the event thread or the configuration check
                // replaces m_onvifTriggers.
                var ret = new Dictionary<string, Tuple<List<string>, string>>();
                lock (m_locker)
                {
                    foreach (var pair in m_onvifTriggers)
                    {
                        ret.Add(pair.Key, new Tuple<List<string>, string>(new List<string>(pair.Value.Item1), pair.Value.Item2));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Copy of the relay tokens read at the last connect. It is empty before any connect or
        /// when the relay read failed.
        /// </summary>
        public IList<string> RelayOutputs => new List<string>(m_relayTokens);

        // PTZ POS test snippet
        public Tuple<float, float, float> PTZPosition
        {
            get
            {
                Tuple<float, float, float> pos = null;

                // Each read sends a GetStatus request to the PTZ service for the first media
                // profile, so reading this property blocks on the network. It returns null when
                // the request fails, otherwise (PositionX, PositionY, PositionZ).
                OnvifGetStatusResponse statusResponse = OnvifGetStatus.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                    m_PTZServiceAddress, m_profileTokenZero);
                if (statusResponse != null)
                {
                    pos = new Tuple<float, float, float>(statusResponse.PositionX, statusResponse.PositionY, statusResponse.PositionZ);
                }
                return pos;
            }
        }

        /// <summary>
        /// Keys of m_medProfiles as read at the last connect or configuration check.
        /// </summary>
        public ReadOnlyCollection<string> MediaProfiles => new List<string>(m_medProfiles.Keys).AsReadOnly();

        #endregion Properties.

        #region Events

        /// <summary>
        /// A trigger from the camera has changed.
        /// </summary>
        public event EventHandler<OnvifTriggerChangedEventArgs> OnvifTriggerChanged;

        /// <summary>
        /// Raised for notifications that mark a moment rather than a state: rules with an
        /// unsupported data type, and rule notifications that carry no data. The value is the local
        /// time formatted with the invariant culture.
        /// </summary>
        public event EventHandler<OnvifTriggerChangedEventArgs> OnvifSingleShotFired;

        /// <summary>
        /// The configuration on the camera has changed.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// The state of the connection has changed.
        /// </summary>
        public event EventHandler<OnvifCameraConnectionChangedEventArgs> CameraConnected;

        /// <summary>
        /// logging information.
        /// </summary>
        public event EventHandler<OnvifLoggingEventArgs> OnvifLogging;

        #endregion Events.

        #region public methods.

        /// <summary>
        /// Don't do anything other than storing the parameters and mark not initialized.
        /// </summary>
        /// <param name="configuredName">Onvif camera name from controlcenter</param>
        /// <param name="connectionProperties">Onvif connection parameters</param>
        /// <param name="useAllOptions">Get all available options from the device</param>
        /// <exception cref="ArgumentNullException">Throws an ArgumentNullException if the url is null.</exception>
        public OnvifCamera(string configuredName, OnvifConnectionProperties connectionProperties, bool useAllOptions = false)
        {
            // Only validates and stores. No network traffic happens until Initialize starts the
            // reconnect timer.
            m_configureName = configuredName ?? throw new ArgumentNullException(nameof(configuredName));
            m_connectionProperties = connectionProperties ?? throw new ArgumentNullException(nameof(connectionProperties));
            m_bUseAllOptions = useAllOptions;
        }

        /// <summary>
        /// Initialize the object.. Try to connect.
        /// </summary>
        public bool Initialize(int minWait = 1000, int maxWait = 60000)
        {
            bool ret = false;

            // A second call while initialized returns false without creating more timers. After
            // Shutdown has reset the flag, it can be called again.
            if (false == m_bInitialized)
            {
                m_logger.LoggingChanged += OnOnvifLoggingChanged;
                // The first connect attempt is delayed by a random [minWait, maxWait) ms, between
                // 1 s and 60 s with the defaults. Random.Next throws ArgumentOutOfRangeException
                // if minWait is greater than maxWait.
                int nextWait = new Random().Next(minWait, maxWait);
                // Callbacks run on thread-pool threads. OnConnectionTimerElapsed stops this timer
                // on entry and sets its next due time itself.
                m_reconnectTimer = new System.Threading.Timer(OnConnectionTimerElapsed, null, nextWait, ReconnectTimeout);
                // Created disabled; a successful connection starts it.
                m_configurationChangedTimer = new System.Threading.Timer(OnCheckConfigurationChangesTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
                m_logger?.LogDebug("OnvifCamera.Initialize done, first connect attempt {0}ms", nextWait);
                m_bInitialized = true;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Shut the camera down. Disconnect.
        /// </summary>
        public void Shutdown()
        {
            // Cleared first so that the pull thread, seeing Connected false after a failed pull,
            // does not start a disconnect cycle while shutdown is tearing things down.
            Connected = false;
            // Called before taking m_locker, so it does not wait behind a reconnect or
            // configuration check that holds the lock.
            m_cancellationTokenHelper.ReleaseAllTokens();
            lock (m_locker)
            {
                // Cleared under the lock along with the timers. A reconnect callback already
                // waiting on m_locker then finds the timer null and skips its attempt.
                m_bInitialized = false;

                if (null != m_reconnectTimer)
                {
                    m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_reconnectTimer.Dispose();
                    m_reconnectTimer = null;
                }
                if (null != m_configurationChangedTimer)
                {
                    m_configurationChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_configurationChangedTimer.Dispose();
                    m_configurationChangedTimer = null;
                }
                if (null != m_rtpClient)
                {
                    m_rtpClient.RtpMessageReceived -= OnRtpMessageReceived;
                    m_rtpClient.Shutdown();
                    m_rtpClient.Dispose();
                    m_rtpClient = null;
                }
                // Present only while a subscription exists. The flag is cleared before anything
                // else so both worker loops stop on their next check.
                if (null != m_pullPointSubscriptionReferenceAddress)
                {
                    // disconnect the PP.

                    // 1 stop the thread
                    m_pullPointRunning = false;
                    m_logger.LogDebug("Stop pp {0}", m_pullPointSubscriptionReferenceAddress);

                    // 2 unsubscribe
                    OnvifPullPointUnsubscribeResponse unsubscribeResponse = OnvifPullPointUnsubscribeRequest.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                                            m_pullPointSubscriptionReferenceAddress, m_pullPointSubscriptionReferenceId, UnsubscribeTimeout);

                    // The result only feeds this debug line. Teardown continues whether or not the
                    // camera acknowledged the unsubscribe.
                    m_logger.LogDebug("Unsubbed re = {0}", unsubscribeResponse != null ? "NOT NULL" : "NULL");

                    // drop the queue.
                    if (null != m_eventsQueue)
                    {
                        // CompleteAdding followed by Dispose makes the handler's blocked Take
                        // throw. The handler catches that, re-checks m_pullPointRunning (already
                        // false) and exits. Adds from the pull thread after this point throw and
                        // are caught there.
                        m_eventsQueue.CompleteAdding();
                        m_eventsQueue.Dispose();
                        m_eventsQueue = null;
                    }

                    if (null != m_pullPointThread)
                    {
                        // Waits at most 100 ms. A thread still inside a pull request is left
                        // running; it exits once that request returns and it reads the cleared
                        // flag.
                        m_pullPointThread.Join(100);
                        m_pullPointThread = null;
                    }

                    if (null != m_eventHandlingThread)
                    {
                        m_eventHandlingThread.Join(100);
                        m_eventHandlingThread = null;
                    }

                    // Clearing it marks the subscription as gone, so a later OnCameraDisconnected
                    // skips this teardown.
                    m_pullPointSubscriptionReferenceAddress = null;
                }

                // Undoes the subscription made in Initialize, so a later Initialize does not
                // forward each log line twice.
                m_logger.LoggingChanged -= OnOnvifLoggingChanged;
            }
        }

        /// <summary>
        /// Test a connection to an Onvif device at the specified IP.
        /// Same operations as init but no event system to be setup.
        /// </summary>
        /// <returns></returns>
        public bool TestConnection()
        {
            // A single device-information request with the short test timeout. It uses
            // m_camTimeDiff as it stands, which is zero until a connect has measured the camera
            // clock, and assigns nothing in this class.
            OnvifGetDeviceInformationResponse capabilitiesResponse = OnvifGetDeviceInformation.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                 m_connectionProperties.ConnectionUrl, out _, TestConnectionTimout);

            return null != capabilitiesResponse;
        }

        /// <summary>
        /// Test a connection to an Onvif device at the specified IP.
        /// Same operations as init but no event system to be setup.
        /// </summary>
        /// <remarks>
        /// This method returns a error code.
        /// </remarks>

        /// <returns></returns>
        public OnvifCommunicationError TestConnectionNEW()
        {
   
            // Same request as TestConnection, but returns the call's error code instead of a bool.
            OnvifGetDeviceInformation.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                m_connectionProperties.ConnectionUrl, out OnvifCommunicationError errorCode, TestConnectionTimout);
            return errorCode;
        }

        /// <summary>
        /// Move the camera a bit. The camera has to support relative moves.
        /// </summary>
        /// <param name="x">translation x</param>
        /// <param name="y">translation y</param>
        /// <param name="z">translation z</param>
        /// <returns>True if the camera was able to move.</returns>
        public bool RelativeMove(float x, float y, float z)
        {
            // All PTZ commands target m_profileTokenZero on m_PTZServiceAddress, and both are only
            // set while connected. A true result means the camera returned a response.
            return null != OnvifRelativeMove.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                         m_PTZServiceAddress, m_profileTokenZero, x, y, z);
        }

        /// <summary>
        /// Move the camera continuously in the desired direction.
        /// </summary>
        /// <see cref="StopMove"/>
        /// <param name="x">translation x</param>
        /// <param name="y">translation y</param>
        /// <param name="z">translation z</param>
        /// <returns>True is the camera was able to move.</returns>
        public bool ContinuousMove(float x, float y, float z)
        {
            // Uses the same profile and service as RelativeMove. Success only means the request
            // was answered.
            return null != OnvifContinuousMove.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_PTZServiceAddress, m_profileTokenZero, x, y, z, 0);
        }

        /// <summary>
        /// Stop the PTZ for camera.
        /// </summary>
        /// <returns>True if the camera succesfully stopped.</returns>
        public bool StopMove()
        {
            return null != OnvifStop.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                           m_PTZServiceAddress, m_profileTokenZero, true, true);
        }

        /// <summary>
        /// Move the camera to the position specified.
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <param name="z">z position</param>
        /// <returns>True if the camera was moved. False otherwise.</returns>
        public bool AbsoluteMove(float x, float y, float z)
        {
            return null != OnvifAbsoluteMove.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                             m_PTZServiceAddress, m_profileTokenZero, x, y, z);
        }

        /// <summary>
        /// Downloads one image from the snapshot URL using HTTP credentials from the connection
        /// properties, with a 5-second limit, and blocks the caller. Returns null when there is no
        /// URL, on a non-success status, or on a failure surfacing as AggregateException.
        /// </summary>
        public byte[] GetSnapShot()
        {
            byte[] ret = null;
            if (null != m_snapShotUri)
            {
                try
                {
                    // A new handler and client are created per call and disposed before returning.
                    // The credentials go to the handler so it can answer an HTTP authentication
                    // challenge.
                    var m_fetcher = new HttpClientHandler() { Credentials = new NetworkCredential(m_connectionProperties.Username, m_connectionProperties.Password) };
                    using (HttpClientHandler handler = m_fetcher)
                    {
                        using (HttpClient client = new (handler))
                        {
                            using (HttpRequestMessage req = new (HttpMethod.Get, m_snapShotUri.ToString()))
                            {
                                // Cancels the send after 5000 ms. The cancellation surfaces
                                // through .Result as an AggregateException and is logged below.
                                using (CancellationTokenSource tokenSource = new (5000))
                                {
                                    using (HttpResponseMessage res = client.SendAsync(req, tokenSource.Token).Result)
                                    {
                                        if (res.IsSuccessStatusCode)
                                        {
                                            ret = res.Content.ReadAsByteArrayAsync().Result;
                                        }
                                        else
                                        {
                                            // Log failed call..
                                            m_logger?.LogWarning("GetSnapShot SendAsync success={0} res={1}", res.IsSuccessStatusCode, res);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (AggregateException aex)
                {
                    // Timeouts, refused connections and name-resolution failures all arrive here,
                    // wrapped by the blocking .Result calls.
                    m_logger?.LogWarning("GetSnapShot Aggexception: \"{0}\"", aex.ToString());
                }
                catch (NotSupportedException)
                {
                }
            }

            return ret;
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Goto home position of the camera.
        /// </summary>
        /// <returns>True if the camera moved. False otherwise.</returns>
        public bool GotoHomePosition()
        {
            // Sent regardless of HomePositionSupported; callers can check that property first.
            return null != OnvifGotoHomePosition.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                     m_PTZServiceAddress, m_profileTokenZero);
        }

        /// <summary>
        /// Goto one of the presets specified here.
        /// </summary>
        /// <param name="presetName">The name of the preset.</param>
        /// <returns>True if the camera moved. False otherwise.</returns>
        public bool GotoPreset(string presetName)
        {
            bool bret = false;
            string presetToken = null;
            // The token is read under m_locker because the configuration check may replace
            // m_presets at the same time. The request itself is sent outside the lock.
            lock (m_locker)
            {
                // An unknown or null name leaves the token null, so false is returned without
                // sending any request.
                if (null != presetName && m_presets.ContainsKey(presetName))
                {
                    presetToken = m_presets[presetName];
                }
            }

            if (null != presetToken)
            {
                bret = null != OnvifGotoPreset.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                           m_PTZServiceAddress, m_profileTokenZero, presetToken);
            }
            return bret;
        }

        #region Relay

        /// <summary>
        /// Activate the relay output on the camera.
        /// </summary>
        /// <param name="relayToken">The output token</param>
        /// <returns></returns>
        public bool ActivateRelayOutput(string relayToken)
        {
            // Whitespace-only tokens are also rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(relayToken))
            {
                throw new ArgumentNullException(nameof(relayToken));
            }

            // Relay state is sent to the device URL from the connection properties rather than to
            // a discovered service address, so it does not depend on GetServices having run.
            return null != OnvifSetRelayOutputState.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_connectionProperties.ConnectionUrl, relayToken, RELAY_ACTIVE_STATE);
        }

        /// <summary>
        /// Deactivate the relay output on the camera.
        /// </summary>
        /// <param name="relayToken">The output token</param>
        /// <returns></returns>
        public bool DeactivateRelayOutput(string relayToken)
        {
            if (string.IsNullOrWhiteSpace(relayToken))
            {
                throw new ArgumentNullException(nameof(relayToken));
            }

            return null != OnvifSetRelayOutputState.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_connectionProperties.ConnectionUrl, relayToken, RELAY_INACTIVE_STATE);
        }

        #endregion Relay

        #region chinese stuff... needed?

        #region EventManager

        /// <summary>
        /// Registers a broker on the camera's event service with the given address, topic prefix
        /// and credentials, and returns true when the camera answered. m_eventServiceAddress is
        /// only known after a successful connect.
        /// </summary>
        public bool AddEventBroker(string address, string topicPrefix, string username, string password)
        {
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (string.IsNullOrEmpty(topicPrefix))
            {
                throw new ArgumentNullException(nameof(topicPrefix));
            }

            return null != OnvifAddEventBroker.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_eventServiceAddress, address, topicPrefix, username, password);
        }

        /// <summary>
        /// Removes the broker registered under the given address. Like AddEventBroker, it needs the
        /// event service address from a successful connect.
        /// </summary>
        public bool DeleteEventBroker(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException(nameof(address));
            }

            return null != OnvifDeleteEventBroker.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_eventServiceAddress, address);
        }

        /// <summary>
        /// Returns the camera's broker list, or null when the request fails, so callers must tell
        /// null apart from an empty list.
        /// </summary>
        public IList<OnvifMqttBroker> GetEventBrokers()
        {
            List<OnvifMqttBroker> brokers = null;

            OnvifGetEventBrokersResponse response = OnvifGetEventBrokers.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                m_eventServiceAddress);

            if (null != response)
            {
                brokers = response.Brokers;
            }

            return brokers;
        }

        #endregion EventManager

        #region DeviceOption

        /// <summary>
        /// Sends one auxiliary command string to the device URL. AuxiliaryCommands holds the
        /// strings the camera advertised at connect.
        /// </summary>
        public bool SendAuxiliaryCommands(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException(nameof(command));
            }

            return null != OnvifMessages.OnvifSendAuxiliaryCommand.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                               m_connectionProperties.ConnectionUrl, command);
        }
        
        #endregion DeviceOption

        #endregion chinese stuff... needed?

        #region Info

        /// <summary>
        /// Static and independent of any instance: it uses its own logger and token helper, passes
        /// no credentials and waits at most TestConnectionTimout. Returns an empty string when the
        /// request fails or the hostname is absent.
        /// </summary>
        public static string GetHostname(Uri connectionUri)
        {
            if (null == connectionUri)
            {
                throw new ArgumentNullException(nameof(connectionUri));
            }

            string ret = string.Empty;
            // The token helper is disposed when this block ends, after the response has been read.
            using (var ct = new CancellationTokenHelper())
            {
                OnvifGetHostnameResponse response = OnvifGetHostname.SendMessage(new OnvifLogger(), ct, connectionUri, TestConnectionTimout);
                if (null != response)
                {
                    ret = response.Hostname ?? string.Empty;
                }
            }

            return ret;
        }

        #endregion Info

        #endregion public methods.

        /// <summary>
        /// Create a clean uri to use as bidirectional audio source.
        /// Will clear profile if it does exist and then create all things needed.
        /// This profile will be fine to delete after usage.
        /// Mode to set in device.
        /// </summary>
        private Uri GetStreamUriForAudioBackchannel(string profileName)
        {
            // Each stage below runs only when the previous stage produced its output. goodStatus
            // is recomputed from that output (a token, a list or a flag), and outputs are only
            // filled while goodStatus is true. So one failure leaves every later output empty, and
            // the method returns null.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                throw new ArgumentNullException(nameof(profileName));
            }

            bool goodStatus = false;

            // Check if we need to remove old profile
            OnvifCommunicationError errorCode = OnvifCommunicationError.NoError;
            OnvifGetProfilesResponse profilesResponse = OnvifGetProfiles.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                    m_MediaServiceAddress, out errorCode);

            // If the profile list cannot be read, goodStatus stays false and nothing is created.
            if (OnvifCommunicationError.NoError == errorCode && profilesResponse is not null)
            {
                goodStatus = true;
                foreach (var profile in profilesResponse.Profiles)
                {
                    // Every profile whose name matches is deleted. goodStatus reflects the last of
                    // those deletions.
                    if (profileName.Equals(profile.Name))
                    {
                        // Here we have a previous profile to drop.
                        _ = OnvifDeleteProfile.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                m_MediaServiceAddress, profile.token, out errorCode);

                        // If error.. then we can't setup a new audio stream..
                        goodStatus = OnvifCommunicationError.NoError == errorCode;
                    }
                }
            }

            var profileToken = null as string;
            if (goodStatus)
            {
                // create a new profile.
                OnvifCreateProfileResponse createStatus = OnvifCreateProfile.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                     m_MediaServiceAddress, profileName, out errorCode);

                if (OnvifCommunicationError.NoError == errorCode && createStatus is not null)
                {
                    profileToken = createStatus.Token;
                }
            }

            // From here on, profileToken carries the state: a null or blank token stops every
            // later stage.
            goodStatus = !string.IsNullOrWhiteSpace(profileToken);
            var audioOutputConfigurationToken = null as string;
            if (goodStatus)
            {
                var audioOutputsResponse = OnvifGetAudioOutputConfigurations.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                     m_MediaServiceAddress, out errorCode);
                if (OnvifCommunicationError.NoError == errorCode && audioOutputsResponse is not null)
                {
                    foreach (var audioOutputConfiguration in audioOutputsResponse.Configurations)
                    {
                        // Only outputs whose send primacy is one of the two half-duplex values
                        // qualify. The loop does not break, so when several qualify, the last one
                        // in the list is used.
                        if (audioOutputConfiguration.SendPrimacy == @"www.onvif.org/ver20/HalfDuplex/Auto" || audioOutputConfiguration.SendPrimacy == @"www.onvif.org/ver20/HalfDuplex/Client")
                        {
                            audioOutputConfigurationToken = audioOutputConfiguration.token;
                        }
                    }
                }
            }

            goodStatus = !string.IsNullOrWhiteSpace(audioOutputConfigurationToken);
            if (goodStatus)
            {
                OnvifAddAudioOutputConfigurationResponse addAudioOutputResponse = OnvifAddAudioOutputConfiguration.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                                        m_MediaServiceAddress, profileToken, audioOutputConfigurationToken, out errorCode);
                goodStatus = OnvifCommunicationError.NoError == errorCode && addAudioOutputResponse is not null;
            }

            // get the decoder configurations.
            var decCollection = new List<string>();
            if (goodStatus)
            {
                OnvifGetCompatibleAudioDecoderConfigurationsResponse decResponse = OnvifGetCompatibleAudioDecoderConfigurations.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                m_MediaServiceAddress, profileToken, out errorCode);
                if (OnvifCommunicationError.NoError == errorCode && null != decResponse)
                {
                    foreach (var decResponseConfig in decResponse.DecoderConfigurations)
                    {
                        decCollection.Add(decResponseConfig.token);
                    }
                }
            }

            // An empty decoder list, whether caused by an error or by no compatible decoder, ends
            // the chain here.
            goodStatus = decCollection.Count > 0;
            var selectedDecoder = null as string;
            if (goodStatus)
            {
                // Decoder options are fetched one decoder at a time, and the first decoder
                // offering G711 options is chosen. Decoders after it are not queried.
                foreach (var decConfigToken in decCollection)
                {
                    OnvifGetAudioDecoderConfigurationOptionsResponse decOptionsResponse = OnvifGetAudioDecoderConfigurationOptions.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                    m_MediaServiceAddress, decConfigToken, profileToken, out errorCode);
                    if (OnvifCommunicationError.NoError == errorCode && null != decOptionsResponse)
                    {
                        if (null != decOptionsResponse.G711Options)
                        {
                            selectedDecoder = decConfigToken;
                            break;
                        }
                    }
                }
            }

            goodStatus = !string.IsNullOrWhiteSpace(selectedDecoder);
            if (goodStatus)
            {
                // The response is discarded; only the error code decides whether the stream URI is
                // requested.
                OnvifAddAudioDecoderConfiguration.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                    m_MediaServiceAddress, selectedDecoder, profileToken, out errorCode);
                goodStatus = OnvifCommunicationError.NoError == errorCode;
            }

            // now get the stream to return
            Uri streamUri = null;
            if (goodStatus)
            {
                // The URI returned belongs to the newly created profile, which stays on the camera
                // after this method returns.
                var uriResponse = OnvifGetStreamUri.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                     m_MediaServiceAddress, profileToken, out errorCode);
                if (OnvifCommunicationError.NoError == errorCode && null != uriResponse)
                {
                    streamUri = uriResponse.StreamUri;
                }
            }

            return streamUri;
        }

        /// <summary>
        /// Remove a profile with the given profileName.
        /// </summary>
        private bool DeleteProfile(string profileName)
        {
            if (string.IsNullOrWhiteSpace(profileName))
            {
                throw new ArgumentNullException(nameof(profileName));
            }

            OnvifCommunicationError errorCode;

            // The given string is sent as the profile identifier of the delete request. The result
            // is true only when the call reports NoError.
            _ = OnvifDeleteProfile.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                    m_MediaServiceAddress, profileName, out errorCode);

            return OnvifCommunicationError.NoError == errorCode;
        }

        /// <summary>
        /// Dispose pattern. Dispose unmanaged and optionally managed resources..
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_bDisposed)
            {
                if (disposing)
                {
                    // Managed..
                    Shutdown();
                    // Shutdown runs before the token helper is disposed, so the unsubscribe
                    // request it may send can still use the helper.
                    if (null != m_cancellationTokenHelper)
                    {
                        m_cancellationTokenHelper.Dispose();
                    }
                    if (null != m_rtpClient)
                    {
                        m_rtpClient.Dispose();
                        m_rtpClient = null;
                    }
                    if (null != m_reconnectTimer)
                    {
                        m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        m_reconnectTimer.Dispose();
                        m_reconnectTimer = null;
                    }
                    if (null != m_configurationChangedTimer)
                    {
                        m_configurationChangedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        m_configurationChangedTimer.Dispose();
                        m_configurationChangedTimer = null;
                    }
                }
                // Unmanaged..
                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Builds the whole connected state in order and is called under m_locker by
        /// OnConnectionTimerElapsed. The clock offset feeds authentication, device information and
        /// GetServices decide goodStatus, and the service addresses gate analytics, events,
        /// profiles and PTZ. The pull-point threads start last, once triggers exist to match
        /// notifications against. The result is the last errorCode written (by GetDateTime,
        /// GetDeviceInformation, GetServices or the main stream URI request), or InternalError
        /// after an exception.
        /// </summary>
        private OnvifCommunicationError GetOnvifCapabilities()
        {
            m_logger.LogDebug("GetOnvifCaps url=\"{0}\"", m_connectionProperties.ConnectionUrl);
            OnvifCommunicationError errorCode = OnvifCommunicationError.NoError;
            // Sent without credentials, because the offset it yields is needed before anything
            // else can be authenticated.
            var getDateTimeResponse = OnvifGetDateTime.SendMessage(m_logger, m_cancellationTokenHelper, m_connectionProperties.ConnectionUrl, out errorCode);
            bool goodStatus = null != getDateTimeResponse;

            if (!goodStatus)
            {
                m_logger.LogWarning("OnvifGetDateTime == NULL");
            }

            try
            {
                if (goodStatus)
                {
                    // Offset equals local UTC now minus camera UTC; a camera 3 s behind gives
                    // +00:00:03.
                    m_camTimeDiff = DateTime.Now.ToUniversalTime().Subtract(getDateTimeResponse.UtcTime);
                    m_logger?.LogDebug("Timediff with cam: {0}", m_camTimeDiff.ToString());

                    // Relays and inputs are read before GetConfiguredEvents so it can add the
                    // RelayOutputActivated and DigitalInputActivated triggers.
                    OnvifGetRelayOutputsResponse relayOutputResponse = OnvifGetRelayOutputs.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_connectionProperties.ConnectionUrl);
                    if (null != relayOutputResponse)
                    {
                        m_relayTokens = relayOutputResponse.RelayOutputs;
                    }
                    else
                    {
                        // GetConfiguredEvents puts this list object itself into the trigger table.
                        // So clearing it also empties the relay trigger's item list stored from an
                        // earlier connect.
                        m_relayTokens.Clear();
                    }

                    OnvifGetDigitalInputsResponse getDigitalInputsResponse = OnvifGetDigitalInputs.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_connectionProperties.ConnectionUrl);
                    if (null != getDigitalInputsResponse)
                    {
                        m_digitalInputTokens = getDigitalInputsResponse.DigitalInputs;
                    }
                    else
                    {
                        m_digitalInputTokens.Clear();
                    }

                    // Fully qualified because the Events namespace also has an
                    // OnvifGetServiceCapabilities; this one is sent to the device URL.
                    var getAuxResponse = OnvifMessages.OnvifGetServiceCapabilities.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_connectionProperties.ConnectionUrl);
                    if (null != getAuxResponse)
                    {
                        m_auxiliaryCommands = getAuxResponse.AuxiliaryCommands;
                    }

                    // optional.
                    if (m_bUseAllOptions)
                    {
                        // Scopes are only logged.
                        OnvifGetScopesResponse scop = OnvifGetScopes.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_connectionProperties.ConnectionUrl);
                        if (null != scop)
                        {
                            if (null != scop.Scopes)
                            {
                                m_logger.LogWarning("Scopes: {0}", string.Join(",", scop.Scopes));
                            }
                        }
                    }

                    // The first call whose failure counts as a failed connection. The earlier
                    // relay, input and capability reads can fail without changing goodStatus.
                    var getDeviceResponse = OnvifGetDeviceInformation.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                        m_connectionProperties.ConnectionUrl, out errorCode, MessageTimeOut);

                    if (null != getDeviceResponse)
                    {
                        m_cameraInformation = string.Format(CultureInfo.InvariantCulture,
                            "Modelinformation - Manufacturer=\"{0}\", Model=\"{1}\", FirmwareVersion=\"{2}\", HardwareId=\"{3}\", SerialNumber=\"{4}\"",
                            getDeviceResponse.Manufacturer, getDeviceResponse.Model, getDeviceResponse.FirmwareVersion, getDeviceResponse.HardwareId, getDeviceResponse.SerialNumber);
                        m_logger.LogWarning("Modelinformation - Manufacturer=\"{0}\", Model=\"{1}\", FirmwareVersion=\"{2}\", HardwareId=\"{3}\", SerialNumber=\"{4}\"",
                            getDeviceResponse.Manufacturer, getDeviceResponse.Model, getDeviceResponse.FirmwareVersion, getDeviceResponse.HardwareId, getDeviceResponse.SerialNumber);
                    }
                    else
                    {
                        goodStatus = false;
                        m_logger.LogWarning("OnvifGetDeviceInformationResponse == NULL");
                    }

                    if (goodStatus)
                    {
                        OnvifGetServicesResponse getServicesResponse = OnvifGetServices.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                            m_connectionProperties.ConnectionUrl, out errorCode);

                        if (null != getServicesResponse)
                        {
                            // Any of these can come back null. Each later step in this method
                            // checks the address it needs.
                            m_eventServiceAddress = getServicesResponse.EventServiceAddress;
                            m_MediaServiceAddress = getServicesResponse.MediaServiceAddress;
                            m_PTZServiceAddress = getServicesResponse.PtzServiceAddress;
                        }
                        else
                        {
                            m_logger.LogWarning("OnvifGetServices == NULL");
                            goodStatus = false;
                        }
                    }
                }

                // Analytics tokens
                if (goodStatus && null != m_MediaServiceAddress)
                {
                    // Analytics tokens must be in place before GetConfiguredEvents, which queries
                    // rules for each token.
                    OnvifGetAnalyticsConfigurationResponse configs = OnvifGetAnalyticsConfiguration.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                                                m_MediaServiceAddress);
                    if (null != configs)
                    {
                        if (null != configs.Tokens)
                        {
                            m_videoAnalyticsTokens = configs.Tokens;
                        }
                    }
                }

                // subscribe to events if available.
                if (goodStatus && null != m_eventServiceAddress)
                {
                    OnvifMessages.Events.OnvifGetServiceCapabilities.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                        m_eventServiceAddress);

                    // When the camera's event properties cannot be read, the previous
                    // m_onvifTriggers is kept unchanged.
                    if (GetConfiguredEvents(out Dictionary<string, Tuple<List<string>, string>> triggers))
                    {
                        m_onvifTriggers = triggers;
                    }
                    else
                    {
                        m_logger.LogWarning("GetConfiguredEvents == NULL");
                    }
                }

                if (goodStatus && null != m_MediaServiceAddress)
                {
                    // Writes straight into the default-token fields. A camera without profiles or
                    // PTZ nodes leaves them null, which skips the stream, snapshot and PTZ steps
                    // below.
                    GetTokens(m_connectionProperties.Username, m_connectionProperties.Password, m_MediaServiceAddress, m_PTZServiceAddress, out m_profileTokenZero,
                        out m_ptzTokenZero);
                    if (m_bUseAllOptions && null != m_MediaServiceAddress)
                    {
                        if (false == string.IsNullOrWhiteSpace(m_profileTokenZero))
                        {
                            // Stream uri.
                            var streamResponse = OnvifGetStreamUri.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                m_MediaServiceAddress, m_profileTokenZero, out errorCode);

                            if (OnvifCommunicationError.NoError == errorCode && null != streamResponse)
                            {
                                try
                                {
                                    m_streamUri = streamResponse.StreamUri;
                                }
                                catch (ArgumentNullException)
                                {
                                }
                                catch (UriFormatException)
                                {
                                }
                            }

                            // Only logs each profile's stream URI; m_streamUri keeps the first
                            // profile's URI.
                            foreach (var medKey in m_medProfiles.Keys)
                            {
                                streamResponse = OnvifGetStreamUri.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                    m_MediaServiceAddress, medKey, out OnvifCommunicationError ec);
                                if (OnvifCommunicationError.NoError == ec && null != streamResponse)
                                {
                                    m_logger?.LogWarning("StreamUri [{0}] = {1}", medKey, streamResponse.StreamUri);
                                }
                            }

                            // and the snapshot.. Handle lower case etc...
                            var snapResponse = OnvifGetSnapshotUri.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                                m_MediaServiceAddress, m_profileTokenZero);
                            if (null != snapResponse)
                            {
                                m_snapShotUri = snapResponse.SnapshotUri;
                            }
                        }

                        // Optional..
                        var getAudioOutputResponse = OnvifGetAudioOutputs.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                            m_MediaServiceAddress);
                        if (null != getAudioOutputResponse)
                        {
                            m_logger?.LogWarning("Audio outputs: {0}", string.Join(',', getAudioOutputResponse.Outputs));
                        }

                        var getAudioResponse = OnvifGetAudioSources.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                            m_MediaServiceAddress);
                        if (null != getAudioResponse)
                        {
                            m_logger?.LogWarning("Audio sources: {0}", string.Join(';', getAudioResponse.AudioChannels.Select(x => x.Key + "=" + x.Value)));
                        }
                    }

                    // PTZ extra..
                    if (null != m_PTZServiceAddress && !string.IsNullOrWhiteSpace(m_profileTokenZero) && !string.IsNullOrWhiteSpace(m_ptzTokenZero))
                    {
                        // Home support and PTZ auxiliary commands come from the first PTZ node;
                        // presets come from the first media profile.
                        m_bHomeSupported = GetPTZNodeOptions(m_connectionProperties.Username, m_connectionProperties.Password, m_PTZServiceAddress, m_ptzTokenZero, out m_ptzAuxiliaryCommands);
                        m_presets = GetPresets(m_connectionProperties.Username, m_connectionProperties.Password, m_PTZServiceAddress, m_profileTokenZero);
                    }
                    if (goodStatus && null != m_eventServiceAddress)
                    {
                        // The subscription is created last, so the handling thread starts with
                        // triggers, presets and tokens already in place.
                        var pullPointSubscription = OnvifCreatePullPointSubscriptionRequest.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                            m_eventServiceAddress, PullPointDefaultRenewTime);

                        if (null != pullPointSubscription && !string.IsNullOrWhiteSpace(pullPointSubscription.SubscriptionReferenceAddress))
                        {
                            // try to create the pp uri..
                            try
                            {
                                // The Uri constructor throws UriFormatException for a malformed
                                // address. Then no threads start and the error code is left
                                // unchanged, so the connect can still succeed without an event
                                // subscription.
                                m_pullPointSubscriptionReferenceAddress = new Uri(pullPointSubscription.SubscriptionReferenceAddress);
                                m_pullPointSubscriptionReferenceId = pullPointSubscription.SubscriptionReferenceId;

                                // reset the queue.
                                m_eventsQueue = new ();

                                // start the pull point worker..
                                m_pullPointRunning = true;
                                // m_pullPointRunning is set before the threads start because both
                                // loops exit as soon as they read it as false.
                                m_pullPointThread = new Thread(ExecuteGetPullPointMessages);
                                m_pullPointThread.Start();

                                m_eventHandlingThread = new Thread(ExeHandleEvents);
                                m_eventHandlingThread.Start();
                            }
                            catch (UriFormatException)
                            {
                                m_logger.LogWarning("Pull point subscription reference {0} not a valid uri", pullPointSubscription.SubscriptionReferenceAddress);
                            }
                        }
                        else
                        {
                            m_logger.LogDebug("Failed to start pp {0}", m_eventServiceAddress);
                        }
                    }
                }
            } // try.
            catch (Exception ex)
            {
                // Any exception in the steps above ends the attempt with InternalError. Fields
                // already assigned before the exception keep their new values.
                m_logger.LogError("GetCaps EXCEPTION ip=\"{0}\": EXC {1}", m_connectionProperties.ConnectionUrl, ex);
                errorCode = OnvifCommunicationError.InternalError;
                goodStatus = false;
            }

            return errorCode;
        }

        /// <summary>
        /// Handler for m_rtpClient's RtpMessageReceived, detached on shutdown and disconnect. It
        /// only logs each packet's SSRC and payload.
        /// </summary>
        private void OnRtpMessageReceived(object sender, RtpPacketEventArgs e)
        {
            // FYI.
            m_logger.LogError("RTPSTREAM: SSRC: {0} p=\"{1}\"", e.SSRC, e.Payload);
        }

        /// <summary>
        /// Builds the complete trigger table from current state and camera queries. Inputs and
        /// relays come from the token lists, static and IVA triggers from event properties, and
        /// analytics rule triggers from the media service. Returns false only when event properties
        /// or their topics could not be read; both callers then discard the table. Both callers run
        /// it under m_locker.
        /// </summary>
        private bool GetConfiguredEvents(out Dictionary<string, Tuple<List<string>, string>> onvifTriggers)
        {
            var bRet = true;

            onvifTriggers = new Dictionary<string, Tuple<List<string>, string>>();

            // Add digital inputs.
            if (m_digitalInputTokens.Count > 0)
            {
                // The tuple holds the m_digitalInputTokens list itself, not a copy.
                onvifTriggers.Add(DIGITAL_INPUT_TRIGGER, new Tuple<List<string>, string>(m_digitalInputTokens, ONVIF_BOOLEAN_TYPE));
            }

            // Add relays as tokens for output, this means we don't have to find the token in device onvif mngr.
            if (m_relayTokens.Count > 0)
            {
                // Relay items are tokens, which the handling thread compares with the RelayToken
                // source item of relay notifications.
                onvifTriggers.Add(RELAY_OUTPUT_TRIGGER, new Tuple<List<string>, string>(m_relayTokens, ONVIF_BOOLEAN_TYPE));
            }

            var getEventPropertiesResponse = OnvifGetEventProperties.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_eventServiceAddress);
            if (null != getEventPropertiesResponse && null != getEventPropertiesResponse.Topics)
            {
                // Save the needed subscriptions from the DG.
                foreach (KeyValuePair<string, OnvifGetEventPropertiesResponse.MessageDescription> subscriptionItem in getEventPropertiesResponse.Topics)
                {
                    // Ok so the point here is to reduce the complexity of the triggers sent to the VideoManager. Basically, if the topics are known to be boolean, the VM does not
                    // need to know on what rule they trigger on. The triggerdefinition on the themes will always be simply "Bool". In contrast the vm needs to know here the token is to be on a relay out side 1 or 2.
                    if (null != subscriptionItem.Value && null != subscriptionItem.Value.Data && null != subscriptionItem.Value.Data.SimpleItemDescription)
                    {
                        // A topic counts as boolean only when it is listed in BooleanTopics and
                        // the camera declares a boolean type, with or without a namespace prefix.
                        // A listed topic with another type falls through to the checks below.
                        if (BooleanTopics.ContainsKey(subscriptionItem.Key) &&
                            (subscriptionItem.Value.Data.SimpleItemDescription.Type.EndsWith(NS_ONVIF_BOOLEAN_TYPE) || subscriptionItem.Value.Data.SimpleItemDescription.Type == ONVIF_BOOLEAN_TYPE))
                        {
                            // All recognized boolean topics collapse into one StaticBoolTrigger
                            // whose items are their short names. For example, a camera offering
                            // motion and storage failure yields StaticBoolTrigger with
                            // [MotionAlarm, StorageFailure].
                            if (false == onvifTriggers.ContainsKey(STATIC_BOOL_TRIGGER))
                            {
                                onvifTriggers.Add(STATIC_BOOL_TRIGGER, new Tuple<List<string>, string>(new List<string> { BooleanTopics[subscriptionItem.Key] }, ONVIF_BOOLEAN_TYPE));
                            }
                            else
                            {
                                onvifTriggers[STATIC_BOOL_TRIGGER].Item1.Add(BooleanTopics[subscriptionItem.Key]);
                            }
                        }
                        else if (FloatTopics.ContainsKey(subscriptionItem.Key) &&
                                  (subscriptionItem.Value.Data.SimpleItemDescription.Type.EndsWith(NS_ONVIF_FLOAT_TYPE) || subscriptionItem.Value.Data.SimpleItemDescription.Type == ONVIF_FLOAT_TYPE))
                        {
                            // The triggers are a little different here but for now it works the same as the BOOL trigger using a static trigger.
                            if (false == onvifTriggers.ContainsKey(STATIC_FLOAT_TRIGGER))
                            {
                                onvifTriggers.Add(STATIC_FLOAT_TRIGGER, new Tuple<List<string>, string>(new List<string> { FloatTopics[subscriptionItem.Key] }, ONVIF_FLOAT_TYPE));
                            }
                            else
                            {
                                onvifTriggers[STATIC_FLOAT_TRIGGER].Item1.Add(FloatTopics[subscriptionItem.Key]);
                            }
                        }
                        else if (subscriptionItem.Key.Contains("IVA"))
                        {
                            // IVA topics are only accepted with a boolean type.
                            if (subscriptionItem.Value.Data.SimpleItemDescription.Type.EndsWith(NS_ONVIF_BOOLEAN_TYPE) || subscriptionItem.Value.Data.SimpleItemDescription.Type == ONVIF_BOOLEAN_TYPE)
                            {
                                // Only topics with exactly three segments are split into a trigger
                                // and an item. For example, "tns1:IVA/Crossing/Line1" gives
                                // trigger "Crossing" with item "Line1"; other shapes are ignored.
                                string[] topicElements = subscriptionItem.Key.Split('/');
                                if (3 == topicElements.Length)
                                {
                                    string ivaType = topicElements[1];
                                    string subType = topicElements[2];
                                    if (false == onvifTriggers.ContainsKey(ivaType))
                                    {
                                        onvifTriggers.Add(ivaType, new Tuple<List<string>, string>(new List<string>(), ONVIF_BOOLEAN_TYPE));
                                    }
                                    onvifTriggers[ivaType].Item1.Add(subType);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                bRet = false;
            }

            // Get Video analytics, it's async in most cases but we handle it slightly different.
            if (null != m_MediaServiceAddress)
            {
                // Acquaring all the data types.
                var rules = new Dictionary<string, OnvifGetSupportedRulesResponse.SupportedRule>();
                // First pass: collects the supported rule descriptions of every analytics token,
                // by name. A name seen twice keeps the later description.
                foreach (var videoAnalyticsToken in m_videoAnalyticsTokens)
                {
                    OnvifGetSupportedRulesResponse supportedRulesResponse = OnvifGetSupportedRules.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                        m_MediaServiceAddress, videoAnalyticsToken);
                    if (null != supportedRulesResponse && null != supportedRulesResponse.SupportedRules)
                    {
                        foreach (var supportedRule in supportedRulesResponse.SupportedRules)
                        {
                            rules[supportedRule.Name] = supportedRule;
                            m_logger?.LogDebug("GetConfiguredEvents add rule {0} - TYPE = {1}", supportedRule.Name, supportedRule.DataType);
                        }
                    }
                }

                // get the tokens from the camera and add the real Videoanalytics with subscriptions.
                foreach (var videoAnalyticsToken in m_videoAnalyticsTokens)
                {
                    // Second pass: each configured rule's Value is looked up among the supported
                    // rule names, and its Key is added as an item of the trigger named by that
                    // Value.
                    OnvifGetRulesResponse rulesResponse = OnvifGetRules.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                        m_MediaServiceAddress, videoAnalyticsToken);
                    if (null != rulesResponse)
                    {
                        foreach (KeyValuePair<string, string> ruleName in rulesResponse.RuleNames)
                        {
                            if (rules.ContainsKey(ruleName.Value) && false == string.IsNullOrWhiteSpace(rules[ruleName.Value].DataType))
                            {
                                string type = rules[ruleName.Value].DataType;

                                // handle the valid types. We don't know the value or denominater but we may get there through notifications.
                                // Numbers are send as float..
                                // Boolean
                                // int
                                if (type == ONVIF_BOOLEAN_TYPE || type == ONVIF_INT_TYPE || type == ONVIF_INTEGER_TYPE || type == ONVIF_FLOAT_TYPE)
                                {
                                    m_logger.LogDebug("GetConfiguredEvents - \"{0}\" type \"{1}\"", ruleName.Key, rules[ruleName.Value].DataType);
                                    if (false == onvifTriggers.ContainsKey(ruleName.Value))
                                    {
                                        // The trigger's type is the rule's data type. So a boolean
                                        // rule type becomes a trigger typed "boolean" that lists
                                        // the rule names configured for it.
                                        onvifTriggers.Add(ruleName.Value, new Tuple<List<string>, string>(new List<string>(), rules[ruleName.Value].DataType));
                                    }
                                    onvifTriggers[ruleName.Value].Item1.Add(ruleName.Key);
                                }
                                else
                                {
                                    m_logger.LogDebug("GetConfiguredEvents - \"{0}\" Unsupported data type \"{1}\"", ruleName.Key, rules[ruleName.Value].DataType);
                                    if (false == onvifTriggers.ContainsKey(ruleName.Value))
                                    {
                                        // Unsupported data types are still registered, typed
                                        // xs:no_type, so their notifications are raised as single
                                        // shots instead of being dropped.
                                        onvifTriggers.Add(ruleName.Value, new Tuple<List<string>, string>(new List<string>(), ONVIF_NO_TYPE));
                                    }
                                    onvifTriggers[ruleName.Value].Item1.Add(ruleName.Key);
                                }
                            }
                            else
                            {
                                // A rule with no matching supported description, or with a blank
                                // data type, is only logged and gets no trigger.
                                m_logger.LogWarning("GetConfiguredEvents - Unknown data type [\"{0}\" // \"{1}\"]", ruleName.Key, ruleName.Value);
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the default tokens: the first media profile's token, which also refreshes
        /// m_medProfiles, and the first PTZ node's token. A null address or a failed call leaves
        /// the matching out value null.
        /// </summary>
        private void GetTokens(string username, string password, Uri mediaServiceAddress, Uri ptzServiceAddress, out string profileToken, out string ptzToken)
        {
            string pt = null;
            string pz = null;

            if (null != mediaServiceAddress)
            {
                var profilesResponse = OnvifGetProfiles.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(username, password, m_camTimeDiff), mediaServiceAddress, out OnvifCommunicationError errorCode);

                // A failed or empty profile reply leaves the previous m_medProfiles in place.
                if (OnvifCommunicationError.NoError == errorCode && null != profilesResponse && null != profilesResponse.Profiles && profilesResponse.Profiles.Count > 0)
                {
                    pt = profilesResponse.Profiles[0].token;
                    m_medProfiles = profilesResponse.MediaProfiles;
                }
            }

            if (null != ptzServiceAddress)
            {
                OnvifGetNodesResponse getNodesResponse = OnvifGetNodes.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(username, password, m_camTimeDiff), ptzServiceAddress);

                if (null != getNodesResponse && getNodesResponse.Tokens.Count > 0)
                {
                    pz = getNodesResponse.Tokens[0];
                }
            }

            profileToken = pt;
            ptzToken = pz;
        }

        /// <summary>
        /// Returns home support and fills the auxiliary commands of one PTZ node. On failure it
        /// returns false with an empty list, which a configuration check reports as a change if the
        /// stored list was not empty.
        /// </summary>
        private bool GetPTZNodeOptions(string username, string password, Uri ptzServiceAddress, string ptzToken, out List<string> auxiliaryCommands)
        {
            var homeSupported = false;
            auxiliaryCommands = new List<string>();

            var getPTZNodeResponse =
                OnvifGetNode.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(username, password, m_camTimeDiff), ptzServiceAddress, ptzToken);

            if (null != getPTZNodeResponse)
            {
                homeSupported = getPTZNodeResponse.HomeSupported;
                auxiliaryCommands = getPTZNodeResponse.AuxiliaryCommands;
            }

            return homeSupported;
        }

        /// <summary>
        /// Maps display names to preset tokens for one media profile. A null address, blank profile
        /// or failed request gives an empty map, and the failed request is also logged.
        /// </summary>
        private Dictionary<string, string> GetPresets(string username, string password, Uri ptzServiceAddress, string mediaProfile)
        {
            var presets = new Dictionary<string, string>();

            // token can actually be NULL according to spec. This means all presets as the result.
            if (null != ptzServiceAddress && !string.IsNullOrWhiteSpace(mediaProfile))
            {
                // The profile token is checked first, so a blank token returns an empty map
                // without sending any request.
                var getPresetsReponse = OnvifGetPresets.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(username, password, m_camTimeDiff), ptzServiceAddress, mediaProfile);

                if (null != getPresetsReponse && null != getPresetsReponse.Presets)
                {
                    // Display names are numbered in the camera's order, and the counter advances
                    // for named presets too. Presets [unnamed, "Door", unnamed] become "Pos1",
                    // "Pos2: Door" and "Pos3". The number keeps keys unique even when the camera
                    // repeats a name, which Dictionary.Add would otherwise reject.
                    var noNamePresets = 1;
                    foreach (var preset in getPresetsReponse.Presets)
                    {
                        if (string.IsNullOrWhiteSpace(preset.Name))
                        {
                            presets.Add(string.Format(CultureInfo.InvariantCulture, "Pos{0}", noNamePresets++), preset.token);
                        }
                        else
                        {
                            presets.Add(string.Format(CultureInfo.InvariantCulture, "Pos{0}: {1}", noNamePresets++, preset.Name), preset.token);
                        }
                    }
                }
                else
                {
                    m_logger.LogWarning("OnvifGetPresets failed on addres=\"{0}\", token=\"{1}\"", ptzServiceAddress, mediaProfile);
                }
            }

            return presets;
        }

        /// <summary>
        /// Consumer loop on its own thread: takes one pulled batch at a time, maps each
        /// notification, then raises the collected events after the batch. Boolean topics normalize
        /// their state to "True" or "False", float topics pass it through, and relay and input
        /// notifications report per source token. Other notifications are resolved through a Rule
        /// or RuleName source item, or else through an IVA topic's segments. Notifications with no
        /// data but a known rule become single shots.
        /// </summary>
        private void ExeHandleEvents()
        {
            while (m_pullPointRunning)
            {
                try
                {
                    // Blocks until a batch arrives. When the queue is completed or disposed, Take
                    // throws; the exception is swallowed and the loop re-checks
                    // m_pullPointRunning.
                    OnvifPullMessagesResponse pullMessagesResponse = m_eventsQueue.Take();
                    if (null != pullMessagesResponse && null != pullMessagesResponse.Notifications)
                    {
                        // Event lists to handle, we need to flush the queue once every take so they don't stack up over time.
                        var triggerChangedEvents = new List<OnvifTriggerChangedEventArgs>();
                        var singleShotEvents = new List<OnvifTriggerChangedEventArgs>();

                        // Go over all the entries received
                        foreach (DataTypes.OnvifNotificationMessage notificationMessage in pullMessagesResponse.Notifications)
                        {
                            // Notifications missing a topic, message or source list are skipped
                            // without logging.
                            if (null != notificationMessage && null != notificationMessage.Topic && null != notificationMessage.Topic.Value && null != notificationMessage.Message &&
                                null != notificationMessage.Message.Message && null != notificationMessage.Message.Message.Source)
                            {
                                string topic = notificationMessage.Topic.Value;

                                // Handle the static sources first, these are ok to not have a valid state. They just tell us that an event happened at "data" time....
                                if (null != notificationMessage.Message.Message.Data && null != notificationMessage.Message.Message.Data.SimpleItem && null != notificationMessage.Message.Message.Data.SimpleItem.Value)
                                {
                                    string state = notificationMessage.Message.Message.Data.SimpleItem.Value;
                                    m_logger.LogDebug("ExecuteGetPullPointMessages \"{0}\" :: \"{1}\" ", notificationMessage.Topic.Value, notificationMessage.Message.Message.Data.SimpleItem.Value);

                                    // Find source..
                                    lock (m_locker)
                                    {
                                        // The mapping runs under m_locker because
                                        // GetRuleTypeAndData and the IVA check read
                                        // m_onvifTriggers, which the configuration check can
                                        // replace.
                                        if (BooleanTopics.ContainsKey(topic))
                                        {
                                            // Set it to the bool version..
                                            string sTemp = state;
                                            // bool.TryParse accepts "true" or "false" in any case.
                                            // Any other state becomes True unless it is exactly
                                            // "0": "1" gives "True", "0" gives "False" and "FALSE"
                                            // gives "False".
                                            if (bool.TryParse(state, out bool bState))
                                            {
                                                sTemp = bState.ToString();
                                            }
                                            else
                                            {
                                                // Try convert to bool from an int or string...
                                                bool bTemp = state != "0";
                                                sTemp = bTemp.ToString();
                                            }

                                            // The naming of the trigger are similar to the subscriptions. SourceID etc?
                                            triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, STATIC_BOOL_TRIGGER,
                                                BooleanTopics[topic], sTemp));
                                        }
                                        else if (FloatTopics.ContainsKey(topic))
                                        {
                                            // Do we have a float or an int here?? Send as is??
                                            triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, STATIC_FLOAT_TRIGGER,
                                                FloatTopics[topic], state));
                                        }
                                        else if (topic == RELAY_TOPIC)
                                        {
                                            // <tt:Message UtcTime="2019-04-12T09:01:02.349Z" PropertyOperation="Changed">
                                            //           <tt:Source>
                                            //               <tt:SimpleItem Name = "RelayToken" Value="Relay_1" />
                                            //           </tt:Source>
                                            //           < tt:Data>
                                            //               <tt:SimpleItem Name = "LogicalState" Value="active" />
                                            //           </tt:Data>
                                            //       </tt:Message>
                                            foreach (DataTypes.OnvifSimpleItem simpleItem in notificationMessage.Message.Message.Source)
                                            {
                                                // Raises one event per RelayToken item, with the
                                                // token as the item and "True" only for the exact
                                                // state "active".
                                                if (simpleItem.Name == RELAY_TOKEN_NAME)
                                                {
                                                    bool sTemp = state == RELAY_ACTIVE_STATE;
                                                    triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, RELAY_OUTPUT_TRIGGER, simpleItem.Value,
                                                        sTemp.ToString()));
                                                }
                                            }
                                        }
                                        else if (topic == DIGITALINPUT_TOPIC)
                                        {
                                            foreach (DataTypes.OnvifSimpleItem simpleItem in notificationMessage.Message.Message.Source)
                                            {
                                                if (simpleItem.Name == DIGITALINPUT_TOKEN_NAME)
                                                {
                                                    string sTemp = state;
                                                    // An unparseable state such as "1" is forwarded
                                                    // unchanged here, unlike for the boolean topics
                                                    // above.
                                                    if (bool.TryParse(state, out bool b))
                                                    {
                                                        sTemp = b.ToString();
                                                    }
                                                    triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, DIGITAL_INPUT_TRIGGER, simpleItem.Value,
                                                        sTemp));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // IVA is single shots..
                                            string ruleName = null;

                                            // The first source item named Rule or RuleName
                                            // supplies the rule name.
                                            foreach (var simpleItem in notificationMessage.Message.Message.Source)
                                            {
                                                if (simpleItem.Name == "Rule" || simpleItem.Name == "RuleName")
                                                {
                                                    ruleName = simpleItem.Value;
                                                    break;
                                                }
                                            }

                                            if (!string.IsNullOrEmpty(ruleName))
                                            {
                                                // Returns the data type and trigger name of the
                                                // first trigger whose items contain the rule name,
                                                // or null.
                                                var triggerType = GetRuleTypeAndData(ruleName);
                                                if (null != triggerType)
                                                {
                                                    string sTemp = state;
                                                    // Rules registered as xs:no_type report a moment
                                                    // rather than a state, so the value sent is the
                                                    // local time.
                                                    if (triggerType.Item1 == ONVIF_NO_TYPE)
                                                    {
                                                        // Unsupported type.
                                                        singleShotEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, triggerType.Item2, ruleName, DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                                                    }
                                                    else
                                                    {
                                                        if (triggerType.Item1.EndsWith(NS_ONVIF_BOOLEAN_TYPE) || triggerType.Item1 == ONVIF_BOOLEAN_TYPE)
                                                        {
                                                            if (bool.TryParse(state, out bool b))
                                                            {
                                                                sTemp = b.ToString();
                                                            }
                                                            else
                                                            {
                                                                // Try convert to bool from an int or string...
                                                                bool bTemp = state != "0";
                                                                sTemp = bTemp.ToString();
                                                            }
                                                        }
                                                        // The trigger name is the rule type and the item is
                                                        // the rule name, matching how GetConfiguredEvents
                                                        // registered them. Int and float states pass through
                                                        // as received.
                                                        triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, triggerType.Item2, ruleName, sTemp));
                                                    }
                                                }
                                                else
                                                {
                                                    m_logger.LogDebug("ExecuteGetPullPointMessages Unknown triggerType ???/{0} :: {1}", ruleName, state);
                                                }
                                            }
                                            else if (topic.Contains("IVA"))
                                            {
                                                // Looks like IVA with true/false..
                                                string[] topicElements = topic.Split('/');
                                                // Only three-segment IVA topics already registered
                                                // as a trigger and item produce an event, and the
                                                // raw state is forwarded.
                                                if (3 == topicElements.Length)
                                                {
                                                    string ivaType = topicElements[1];
                                                    string subTopic = topicElements[2];
                                                    // Verify the type.
                                                    if (m_onvifTriggers.ContainsKey(ivaType) && m_onvifTriggers[ivaType].Item1.Contains(subTopic))
                                                    {
                                                        triggerChangedEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, ivaType, subTopic, state));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // no data.. but maybe a rule?
                                    string ruleName = null;

                                    foreach (var simpleItem in notificationMessage.Message.Message.Source)
                                    {
                                        if (simpleItem.Name == "Rule" || simpleItem.Name == "RuleName")
                                        {
                                            ruleName = simpleItem.Value;
                                            break;
                                        }
                                    }

                                    if (null != ruleName)
                                    {
                                        Tuple<string, string> triggerType;

                                        lock (m_locker)
                                        {
                                            // The lock is taken only for this lookup, because this
                                            // branch runs outside the mapping lock above.
                                            triggerType = GetRuleTypeAndData(ruleName);
                                        }

                                        if (null != triggerType)
                                        {
                                            // Will this VA work? .. depends on if it will be treated as a single shot..
                                            singleShotEvents.Add(new OnvifTriggerChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl, triggerType.Item2, ruleName,
                                                DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                                        }
                                        else
                                        {
                                            m_logger.LogError("ExecuteGetPullPointMessages Unknown triggerType ???/{0} no state", ruleName);
                                        }
                                    }
                                }
                            }
                        }

                        // Trig all events we found...
                        foreach (OnvifTriggerChangedEventArgs triggerArgs in triggerChangedEvents)
                        {
                            // Events are raised on this thread after the whole batch is processed
                            // and outside m_locker, so a slow subscriber delays only later
                            // batches. Within a batch, trigger changes are raised before single
                            // shots.
                            OnvifTriggerChanged?.Invoke(this, triggerArgs);
                        }

                        // Single one as well.
                        foreach (OnvifTriggerChangedEventArgs singelShotArgs in singleShotEvents)
                        {
                            OnvifSingleShotFired?.Invoke(this, singelShotArgs);
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// Producer loop on its own thread: sends one pull request after another on the
        /// subscription and queues every non-null response for ExeHandleEvents. A null response
        /// ends the loop. If the camera still counts as connected, this thread runs
        /// OnCameraDisconnected itself, which unsubscribes and rearms the reconnect timer.
        /// </summary>
        private void ExecuteGetPullPointMessages()
        {
            while (m_pullPointRunning)
            {
                // There is no delay between requests, so the loop's pace is set by how long each
                // pull request takes to return.
                OnvifPullMessagesResponse response = OnvifPullMessagesRequest.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff),
                    m_pullPointSubscriptionReferenceAddress, m_pullPointSubscriptionReferenceId, PullPointDefaultRenewTime, out var ec);
                if (null != response)
                {
                    // Teardown on another thread can null or dispose the queue. An Add that races
                    // with completion or disposal throws, and that batch is dropped.
                    if (null != m_eventsQueue)
                    {
                        try
                        {
                            m_eventsQueue.Add(response);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
                else
                {
                    m_logger.LogWarning("No valid response from OnvifPullMessagesRequest stop listening - \"{0}\". Reason=\"{1}\"", Connected ? "Connected=True" : "Connected=False", ec);
                    m_pullPointRunning = false;

                    // According to spec it's impossible to get the events yet continue the requests without resubscribe
                    // but...
                    // BADREQUEST?? anyway.
                    // lets go and reset..
                    if (Connected)
                    {
                        m_logger.LogError("ExecuteGetPullPointMessages null response BADREQUEST? Force disconnect...");
                        // The flag is already false, so after the disconnect this thread leaves
                        // its loop.
                        OnCameraDisconnected(ec);
                    }
                }
            }

            m_logger.LogDebug("PP loop ended");
        }

        /// <summary>
        /// Linear scan of m_onvifTriggers. Returns a pair of type and trigger name for the first
        /// trigger that has a non-blank type and whose item list contains ruleName, or null if none
        /// does. Callers hold m_locker.
        /// </summary>
        private Tuple<string, string> GetRuleTypeAndData(string ruleName)
        {
            Tuple<string, string> retVal = null;

            foreach (KeyValuePair<string, Tuple<List<string>, string>> triggerDef in m_onvifTriggers)
            {
                if (null != triggerDef.Value && null != triggerDef.Value.Item1 && false == string.IsNullOrWhiteSpace(triggerDef.Value.Item2) && triggerDef.Value.Item1.Contains(ruleName))
                {
                    retVal = new Tuple<string, string>(triggerDef.Value.Item2, triggerDef.Key);
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reconnect attempt on a thread-pool timer thread. Under m_locker it stops the timer and,
        /// when initialized and not connected, runs GetOnvifCapabilities. Success sets Connected
        /// and starts the configuration timer, leaving the reconnect timer stopped until a
        /// disconnect rearms it; failure reschedules. CameraConnected is raised outside the lock on
        /// success, and on failures whose error code differs from the last one reported.
        /// </summary>
        private void OnConnectionTimerElapsed(object o)
        {
            var bFireEvent = false;
            var errorCode = OnvifCommunicationError.Unknown;

            lock (m_locker)
            {
                // Null after Shutdown, so a callback queued before shutdown does nothing.
                if (null != m_reconnectTimer)
                {
                    // Stop the timer..
                    m_reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Only try to reconnect if we are supposed to
                    if (m_bInitialized && false == Connected)
                    {
                        // try to reconnect..
                        errorCode = GetOnvifCapabilities();
                        if (OnvifCommunicationError.NoError == errorCode)
                        {
                            Connected = true;
                            // Each read of CheckNextConfigChangeTimeout draws a new value, so the
                            // first check comes 30 to 90 s after connecting.
                            m_configurationChangedTimer?.Change(CheckNextConfigChangeTimeout, CheckNextConfigChangeTimeout);
                            bFireEvent = true;
                            m_communicationError = errorCode;
                        }
                        else
                        {
                            m_reconnectTimer.Change(NextConnectTime, ReconnectTimeout);
                            m_logger.LogWarning("OnConnectionTimerElapsed Failed to connect");

                            // See if we are suppose to vent that information..
                            if (errorCode != m_communicationError)
                            {
                                // The first failure with a given code raises the event, further
                                // failures with the same code stay quiet, and a change to another
                                // code raises it again.
                                m_communicationError = errorCode;
                                bFireEvent = true;
                            }
                        }
                    }
                }
            }

            if (bFireEvent)
            {
                // Raised outside m_locker, so threads waiting on the lock are not held up by
                // subscribers.
                CameraConnected?.Invoke(this, new OnvifCameraConnectionChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl.OriginalString, Connected, m_communicationError));
            }
        }

        /// <summary>
        /// Heartbeat and configuration poll while connected. It stops its own timer and checks the
        /// camera clock; a failure runs OnCameraDisconnected and leaves this timer stopped.
        /// Otherwise it refreshes the offset and re-reads tokens, PTZ node options, presets and
        /// triggers under m_locker. It raises ConfigurationChanged outside the lock when any of
        /// these differ, then schedules a new random due time.
        /// </summary>
        private void OnCheckConfigurationChangesTimerElapsed(object o)
        {
            lock (m_locker)
            {
                m_configurationChangedTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }

            if (Connected)
            {
                // make a simple getdatetime to verify the connection is ok..

                var errorCode = OnvifCommunicationError.Unknown;
                // Sent without credentials, like the first request on connect, so clock drift
                // cannot make the heartbeat fail authentication.
                var getDateTimeResponse = OnvifGetDateTime.SendMessage(m_logger, m_cancellationTokenHelper, m_connectionProperties.ConnectionUrl, out errorCode);

                if (null == getDateTimeResponse)
                {
                    m_logger.LogWarning("OnHeartBeatTimerElapsed failed to getdatetime. Disconnect.");
                    OnCameraDisconnected(errorCode);
                    // Returning here leaves this timer stopped; OnCameraDisconnected rearms the
                    // reconnect timer instead.
                    return;
                }

                m_camTimeDiff = DateTime.Now.ToUniversalTime().Subtract(getDateTimeResponse.UtcTime);
                m_logger?.LogDebug("HB Timediff with cam: {0}", m_camTimeDiff.ToString());

                var bConfigurationChanged = false;

                // force sync..
                lock (m_locker)
                {
                    // PTZ data is only re-read when both the media and PTZ addresses are known. A
                    // camera without PTZ keeps its presets and PTZ commands untouched here.
                    if (null != m_MediaServiceAddress && null != m_PTZServiceAddress)
                    {
                        GetTokens(m_connectionProperties.Username, m_connectionProperties.Password, m_MediaServiceAddress, m_PTZServiceAddress, out m_profileTokenZero,
                            out m_ptzTokenZero);

                        // Hold the freshly read values. If either default token is blank, they
                        // stay empty, so non-empty stored presets or commands are replaced and a
                        // change is reported.
                        var oldPresets = new Dictionary<string, string>();
                        var oldPTZAuxiliaryCommands = new List<string>();

                        if (false == string.IsNullOrWhiteSpace(m_profileTokenZero) && false == string.IsNullOrWhiteSpace(m_ptzTokenZero))
                        {
                            m_bHomeSupported = GetPTZNodeOptions(m_connectionProperties.Username, m_connectionProperties.Password, m_PTZServiceAddress, m_ptzTokenZero, out oldPTZAuxiliaryCommands);
                            oldPresets = GetPresets(m_connectionProperties.Username, m_connectionProperties.Password, m_PTZServiceAddress, m_profileTokenZero);
                        }

                        // Check for changes..
                        if (false == AreEqual(m_presets, oldPresets))
                        {
                            bConfigurationChanged = true;
                            m_presets = oldPresets;
                            m_logger.LogWarning("Config (Presets or events) changed: \"{0}\"", oldPresets != null ? string.Join(",", oldPresets.Keys) : "NULL");
                        }

                        if (false == AreEqual(m_ptzAuxiliaryCommands, oldPTZAuxiliaryCommands))
                        {
                            bConfigurationChanged = true;
                            m_ptzAuxiliaryCommands = oldPTZAuxiliaryCommands;
                            m_logger.LogWarning("Config (ptz auxiliaryCommands) changed: \"{0}\"", oldPTZAuxiliaryCommands != null ? string.Join(",", oldPTZAuxiliaryCommands) : "NULL");
                        }
                    }

                    if (null != m_eventServiceAddress)
                    {
                        // Most likely these ones..
                        if (GetConfiguredEvents(out Dictionary<string, Tuple<List<string>, string>> triggers))
                        {
                            // Trigger tables are compared by key, type and item set. Only a
                            // successful read can replace the stored table.
                            if (false == AreEqual(m_onvifTriggers, triggers))
                            {
                                bConfigurationChanged = true;
                                m_onvifTriggers = triggers;
                            }
                        }
                    }
                }

                // mark..
                if (bConfigurationChanged)
                {
                    ConfigurationChanged?.Invoke(this, System.EventArgs.Empty);
                }

                lock (m_locker)
                {
                    // Rearmed under the lock. After Shutdown the field is null and nothing is
                    // scheduled.
                    m_configurationChangedTimer?.Change(CheckNextConfigChangeTimeout, CheckNextConfigChangeTimeout);
                }
            }
        }

        /// <summary>
        /// Re-raises each logger message as OnvifLogging, keeping the level and prefixing the text,
        /// so that for a camera named Cam1 a message reads OnvifDevice "Cam1": followed by the
        /// text.
        /// </summary>
        private void OnOnvifLoggingChanged(object sender, OnvifLoggingEventArgs e)
        {
            OnvifLogging?.Invoke(this, new OnvifLoggingEventArgs(e.Level,
                string.Format(CultureInfo.InvariantCulture, "OnvifDevice \"{0}\":{1}", m_configureName, e.Logging)));
        }

        /// <summary>
        /// Tears down a live connection after a failed pull or heartbeat. It marks the camera
        /// disconnected, stops and unsubscribes the pull point, and drops the RTP client. It clears
        /// per-connection tokens, presets and service addresses, raises CameraConnected with
        /// Connected false and the given error, then schedules a reconnect in 30 to 90 s. Triggers,
        /// relay, input and analytics lists are kept until a later connect reads them again.
        /// </summary>
        private void OnCameraDisconnected(OnvifCommunicationError errorCode)
        {
            m_logger.LogWarning("OnCameraDisconnected called");
            // Set before taking m_locker, so the pull thread does not call this method a second
            // time on its next failed pull.
            Connected = false;
            m_communicationError = errorCode;
            m_cancellationTokenHelper.ReleaseAllTokens();

            lock (m_locker)
            {
                if (null != m_pullPointSubscriptionReferenceAddress)
                {
                    // 1 stop the thread
                    m_pullPointRunning = false;

                    m_logger.LogDebug("Stop pp {0}", m_pullPointSubscriptionReferenceAddress);

                    // 2 unsubscribe - we can always try at least close..
                    OnvifPullPointUnsubscribeResponse unsubscribeResponse = OnvifPullPointUnsubscribeRequest.SendMessage(m_logger, m_cancellationTokenHelper, OnvifAuthentication.Authenticate(m_connectionProperties.Username, m_connectionProperties.Password, m_camTimeDiff), m_pullPointSubscriptionReferenceAddress, m_pullPointSubscriptionReferenceId, OnvifCamera.UnsubscribeTimeout);

                    m_logger.LogDebug("Unsubbed re = {0}", unsubscribeResponse != null ? "NOT NULL" : "NULL");

                    // drop the queue.
                    if (null != m_eventsQueue)
                    {
                        m_eventsQueue.CompleteAdding();
                        m_eventsQueue.Dispose();
                        m_eventsQueue = null;
                    }

                    if (null != m_pullPointThread)
                    {
                        // Waits up to 3000 ms for the pull thread and 1000 ms for the handler,
                        // then drops both references either way.
                        m_pullPointThread.Join(3000);
                        m_pullPointThread = null;
                    }
                    if (null != m_eventHandlingThread)
                    {
                        m_eventHandlingThread.Join(OnvifCamera.ConnectionMinimumWaitTime);
                        m_eventHandlingThread = null;
                    }
                    // Dont clear the list or state since they potentially contain settings anyway. But terminate the connection regardless.
                    m_pullPointSubscriptionReferenceAddress = null;
                } // pull point disconnect.

                if (null != m_rtpClient)
                {
                    m_rtpClient.RtpMessageReceived -= OnRtpMessageReceived;
                    m_rtpClient.Shutdown();
                    m_rtpClient.Dispose();
                    m_rtpClient = null;
                } // disconnect rtp

                // clear all settings that don't hold upon reconnect..
                m_bHomeSupported = false;
                // These are discovered again by the next GetOnvifCapabilities. Null addresses make
                // configuration reads skip their steps until then.
                m_profileTokenZero = null;
                m_ptzTokenZero = null;

                // Cleared in place, so PTZPresets and GotoPreset see no presets until the next
                // connect.
                m_presets?.Clear();
                m_eventServiceAddress = null;
                m_MediaServiceAddress = null;
                m_PTZServiceAddress = null;
            }

            // Raised outside m_locker and before the reconnect timer is rearmed.
            CameraConnected?.Invoke(this, new OnvifCameraConnectionChangedEventArgs(m_configureName, m_connectionProperties.ConnectionUrl.OriginalString, Connected, m_communicationError));
            lock (m_locker)
            {
                // Null after Shutdown, in which case no reconnect is scheduled.
                m_reconnectTimer?.Change(NextConnectTime, ReconnectTimeout);
            }
        }

        /// <summary>
        /// Deep comparison of trigger tables. Two nulls are equal, and one null or a different
        /// count is unequal. Otherwise every key of the first table must exist in the second with
        /// non-null tuples, the same type string and item lists equal under AreEqual(List). The
        /// continue skips the chain of false assignments below, each of which catches one failed
        /// condition.
        /// </summary>
        private static bool AreEqual(Dictionary<string, Tuple<List<string>, string>> firstDictionary,
            Dictionary<string, Tuple<List<string>, string>> secondDictionary)
        {
            var ret = true;

            if ((null != firstDictionary) || (null != secondDictionary))
            {
                if ((null == firstDictionary && null != secondDictionary) ||
                    (null != firstDictionary && null == secondDictionary))
                {
                    ret = false;
                }
                else if (firstDictionary.Count != secondDictionary.Count)
                {
                    ret = false;
                }
                else
                {
                    foreach (KeyValuePair<string, Tuple<List<string>, string>> firstDictionaryItem in firstDictionary)
                    {
                        if (secondDictionary.ContainsKey(firstDictionaryItem.Key))
                        {
                            if (null != firstDictionaryItem.Value && null != secondDictionary[firstDictionaryItem.Key])
                            {
                                if (firstDictionaryItem.Value.Item2 == secondDictionary[firstDictionaryItem.Key].Item2)
                                {
                                    if (null != firstDictionaryItem.Value.Item1 && null != secondDictionary[firstDictionaryItem.Key].Item1)
                                    {
                                        if (!AreEqual(firstDictionaryItem.Value.Item1, secondDictionary[firstDictionaryItem.Key].Item1))
                                        {
                                            ret = false;
                                            break;
                                        }
                                        continue;
                                    }

                                    ret = false;
                                    break;
                                }

                                ret = false;
                                break;
                            }

                            ret = false;
                            break;
                        }

                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Order-insensitive comparison by count and membership: ["A","B"] and ["B","A"] are equal,
        /// while ["A"] and ["A","B"] differ on count. A null list throws NullReferenceException;
        /// the trigger-table comparison checks for null before calling this.
        /// </summary>
        private static bool AreEqual(List<string> a, List<string> b)
        {
            var ret = true;

            if (a.Count == b.Count)
            {
                foreach (var s in a)
                {
                    if (false == b.Contains(s))
                    {
                        ret = false;
                    }
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Compares preset maps. Two nulls are equal; otherwise the counts must match and every key
        /// must be present with an ordinally equal value, so {"Pos1": "t1"} and {"Pos1": "t2"}
        /// differ.
        /// </summary>
        private static bool AreEqual(IDictionary<string, string> firstDictionary,
            IDictionary<string, string> secondDictionary)
        {
            var ret = true;

            if ((null != firstDictionary) || (null != secondDictionary))
            {
                if ((null == firstDictionary && null != secondDictionary) ||
                    (null != firstDictionary && null == secondDictionary))
                {
                    ret = false;
                }
                else if (firstDictionary.Count != secondDictionary.Count)
                {
                    ret = false;
                }
                else
                {
                    foreach (string firstDictionaryKey in firstDictionary.Keys)
                    {
                        if (!secondDictionary.TryGetValue(firstDictionaryKey, out string secondValue) || !(firstDictionary[firstDictionaryKey] == secondValue))
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }

            return ret;
        }
    }
}
