/*
 * Loads a native license client library at runtime, binds six of its exports to Cdecl delegates
 * and starts it with device name, storage path and host id. The feature and capability methods
 * each call one export under m_locker and share one error-text buffer that the native side fills
 * on failure. They turn the raw results into strings, counts or byte arrays, and GetFeatures and
 * GenerateCapability retry once with a larger buffer when told more room is needed. Once Shutdown
 * clears the delegates, or before Initialize binds them, these methods log an error and return
 * null or -1. A non-negative ProcessCapability result broadcasts a license-change event.
 */
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.LicenseServer.ConfigurationInterface.ServerSentEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixdalin.LicenseServer.LicenseServer
{
    internal class NativeFlexeraServer
    {
        /// <summary>
        /// Capacity of m_errorText in characters; it limits how much text the native side may write
        /// on failure.
        /// </summary>
        private const int ERROR_BUFFER_SIZE = 1024;     // for native error text: should be >= 1023+1
        /// <summary>
        /// Initial size for both the feature text and the capability output; both retry paths grow
        /// past it.
        /// </summary>
        private const int RESPONSE_BUFFER_SIZE = 4 * 1024; // for native response data: just a guess...reallocate if necessary

        private const string NATIVE_FLEX_VERSION = "6.44.3322";
        private const string INIT_FUNCTION = "initIxdalinSTFlexClient";
        private const string SHUTDOWN_FUNCTION = "shutdownIxdalinSTFlexClient";
        private const string GETFEATURES_FUNCTION = "get_features";
        private const string CHECKFEATURE_FUNCTION = "check_feature";
        private const string GENERATECAP_FUNCTION = "generate_capability";
        private const string PROCESSCAP_FUNCTION = "process_capability";

        /// <summary>
        /// Set only by the result of the init call and cleared by Shutdown; the other methods test
        /// their delegate for null instead of this flag.
        /// </summary>
        private bool m_bInitialized;

        private readonly ILogging m_logger;
        private readonly IEventServer m_eventServer;

        private string m_hostId;
        /// <summary>
        /// Shared by every native call, so it holds the text of the latest failure only and must be
        /// read inside the same lock as the call that filled it.
        /// </summary>
        private readonly StringBuilder m_errorText = new StringBuilder(ERROR_BUFFER_SIZE); // for native error text: should be >= 1023+1
        /// <summary>
        /// Serializes the feature and capability calls and their use of m_errorText.
        /// </summary>
        private readonly object m_locker = new object();

        // Description of the native-function delegates
        #region Native function description

        private InitializeDelegate _initializeFunction;
        /// <summary>
        /// Strings are marshaled as zero-terminated UTF-8; the StringBuilder is passed as a
        /// writable character buffer sized by its capacity.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InitializeDelegate(
            [MarshalAs(UnmanagedType.LPUTF8Str, SizeConst = 256)] string deviceName,
            [MarshalAs(UnmanagedType.LPUTF8Str, SizeConst = 256)] string storagePath,
            [MarshalAs(UnmanagedType.LPUTF8Str, SizeConst = 256)] string hostId,
            [MarshalAs(UnmanagedType.LPUTF8Str, SizeConst = 256)] string toolVersion,
            StringBuilder errorText);

        private ShutdownDelegate _shutdownFunction;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ShutdownDelegate();

        private GetFeaturesDelegate _getFeaturesFunction;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GetFeaturesDelegate(
            StringBuilder buffer,
            int length,
            StringBuilder errorText);

        private CheckFeatureDelegate _checkFeatureFunction;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int CheckFeatureDelegate(
            [MarshalAs(UnmanagedType.LPUTF8Str, SizeConst = 256)] string feature,
            StringBuilder errorText);

        private GenerateCapabilityDelegate _generateCapabilityFunction;
        /// <summary>
        /// Both string lists go out as C string arrays whose lengths come from the count parameters
        /// named by SizeParamIndex; the output is a raw unmanaged buffer that the caller allocates
        /// and frees.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int GenerateCapabilityDelegate(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 1)]
            string[] activationIds,
            int nrOfActivationIds,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)]
            string[] vendorData,
            int nrOfVendorDataEntries,
            IntPtr outputBuffer,
            int outputBufferSize,
            StringBuilder errorText);

        private ProcessCapabilityDelegate _processCapabilityFunction;
        /// <summary>
        /// Takes an unmanaged copy of the capability bytes plus their length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int ProcessCapabilityDelegate(
           IntPtr inputBuffer,
           int inputBufferSize,
           StringBuilder errorText);

        #endregion

        /// <summary>
        /// The logger may be null, as every use goes through ?.; a null event server is rejected at
        /// once.
        /// </summary>
        public NativeFlexeraServer(ILogging logger, IEventServer eventServer)
        {
            m_logger = logger;
            this.m_eventServer = eventServer ?? throw new ArgumentNullException(nameof(eventServer));
        }

        /// <summary>
        /// Load the native library, bind its exported functions and initialize it
        /// </summary>
        /// <param name="nativeLibPath">full path of the native FlexNet client library</param>
        /// <param name="deviceName">name of this device</param>
        /// <param name="storagePath">directory where the license (trusted storage) data is kept</param>
        /// <param name="hostId">host id (serial number) of this device</param>
        /// <returns>true when the native library is loaded and initialized</returns>
        public bool Initialize(string nativeLibPath, string deviceName, string storagePath, string hostId)
        {
            // Stored before loading, so it is kept even when loading fails.
            m_hostId = hostId;
            try
            {
                IntPtr libHandle = NativeLibrary.Load(nativeLibPath);

                _initializeFunction = Marshal.GetDelegateForFunctionPointer<InitializeDelegate>(NativeLibrary.GetExport(libHandle, INIT_FUNCTION));
                _shutdownFunction = Marshal.GetDelegateForFunctionPointer<ShutdownDelegate>(NativeLibrary.GetExport(libHandle, SHUTDOWN_FUNCTION));
                _getFeaturesFunction = Marshal.GetDelegateForFunctionPointer<GetFeaturesDelegate>(NativeLibrary.GetExport(libHandle, GETFEATURES_FUNCTION));
                _checkFeatureFunction = Marshal.GetDelegateForFunctionPointer<CheckFeatureDelegate>(NativeLibrary.GetExport(libHandle, CHECKFEATURE_FUNCTION));
                _generateCapabilityFunction = Marshal.GetDelegateForFunctionPointer<GenerateCapabilityDelegate>(NativeLibrary.GetExport(libHandle, GENERATECAP_FUNCTION));
                _processCapabilityFunction = Marshal.GetDelegateForFunctionPointer<ProcessCapabilityDelegate>(NativeLibrary.GetExport(libHandle, PROCESSCAP_FUNCTION));
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is BadImageFormatException || ex is EntryPointNotFoundException)
            {
                // Only loading and binding failures of these three kinds are caught; they return
                // false before the init export is called.
                m_logger?.LogError($"NativeFlexeraServer.Initialize loading \"{nativeLibPath}\" failed: {ex.Message}");
                return false;
            }

            // 0 from the init export means success and any other code is failure, with the text
            // read from m_errorText while the lock is still held.
            lock (m_locker)
            {
                var rc = _initializeFunction(deviceName, storagePath, m_hostId, NATIVE_FLEX_VERSION, m_errorText);
                m_bInitialized = (rc == 0);
                if (m_bInitialized)
                {
                    m_logger?.LogDebug($"NativeFlexeraServer.Initialize device=\"{deviceName}\" storage=\"{storagePath}\" hostId=\"{m_hostId}\"");
                }
                else
                {
                    m_logger?.LogError($"NativeFlexeraServer.Initialize rc={rc} error: \"{m_errorText.ToString()}\"");
                }
            }

            return m_bInitialized;
        }

        public void Shutdown()
        {
            m_bInitialized = false;

            // Runs the shutdown export only if Initialize bound it; a second Shutdown finds the
            // delegate null and skips it.
            if (_shutdownFunction != null)
            {
                _shutdownFunction();
            }

            // With every delegate null, later feature and capability calls take their "native
            // function==NULL" branch.
            _initializeFunction = null;
            _shutdownFunction = null;

            _getFeaturesFunction = null;
            _checkFeatureFunction = null;
            _generateCapabilityFunction = null;
            _processCapabilityFunction = null;

            m_logger?.LogDebug($"NativeFlexeraServer.Shutdown called");
        }

        /// <summary>
        /// Formatted JSON containing currently supported license features
        /// </summary>
        public string GetFeatures()
        {
            string result = null;

            if (_getFeaturesFunction != null)
            {
                StringBuilder respBuf = null;
                lock (m_locker)
                {
                    respBuf = new StringBuilder(RESPONSE_BUFFER_SIZE);
                    var rc = _getFeaturesFunction(respBuf, respBuf.Capacity, m_errorText);
                    m_logger?.LogDebug($"NativeFlexeraServer.GetFeatures rc = {rc}");
                    // A positive code is the size the native side needs; Capacity is raised to it
                    // and the call repeated once. Example: a first call with 4096 returns 6000,
                    // Capacity becomes 6000 and the second call gets 6000 as its length.
                    if (rc > 0) // buffer too small
                    {
                        // correct the buffer length value
                        respBuf.Capacity = rc;
                        // and retry
                        rc = _getFeaturesFunction(respBuf, respBuf.Capacity, m_errorText);
                    }

                    // Only 0 counts as success; a negative code, or a second positive code after
                    // the retry, leaves the result null.
                    if (rc == 0)
                    {
                        result = respBuf.ToString();
                        m_logger?.LogDebug("NativeFlexeraServer.GetFeatures result = {0}", result);
                    }
                    else
                    {
                        m_logger?.LogDebug($"NativeFlexeraServer.GetFeatures error rc={rc}, error=\"{m_errorText.ToString()}\"");
                    }
                }
            }
            else
            {
                m_logger?.LogError("NativeFlexeraServer.GetFeatures native function==NULL");
            }

            return result;
        }

        /// <summary>
        /// Check if a feature is available
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns>number of available features (0..n), -1 on failure</returns>
        public int CheckFeature(string featureName)
        {
            // Whitespace-only names are refused like null, and both raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(featureName))
            {
                throw new ArgumentNullException(nameof(featureName));
            }

            int result = -1;
            if (_checkFeatureFunction != null)
            {
                lock (m_locker)
                {
                    // The native value is returned unchanged: a count of 0 or more, or a negative
                    // failure code.
                    result = _checkFeatureFunction(featureName, m_errorText);
                    if (result < 0)
                    {
                        m_logger?.LogDebug($"NativeFlexeraServer.CheckFeature error rc={result}, error=\"{m_errorText.ToString()}\"");
                    }
                    else
                    {
                        m_logger?.LogDebug($"NativeFlexeraServer.CheckFeature nrFeatures={result} for \"{featureName}\"");
                    }
                }
            }
            else
            {
                m_logger?.LogError("NativeFlexeraServer.CheckFeature native function==NULL");
            }

            return result;
        }

        public byte[] GetEmptyCapability()
        {
            // Sends two empty lists, so the native side gets zero-length arrays and counts of 0.
            return GenerateCapability(new List<string>(), new List<string>());
        }

        public byte[] GenerateCapability(IList<string> activations, IList<string> vendorData)
        {
            if (activations == null)
            {
                throw new ArgumentNullException(nameof(activations));
            }
            if (vendorData == null)
            {
                throw new ArgumentNullException(nameof(vendorData));
            }

            byte[] result = null;
            if (_generateCapabilityFunction != null)
            {
                lock (m_locker)
                {
                    // Unmanaged output buffer of 4096 bytes; it is freed after copying, or
                    // replaced when too small.
                    IntPtr responseBufferPtr = Marshal.AllocHGlobal(RESPONSE_BUFFER_SIZE);

                    var rc = _generateCapabilityFunction(activations.ToArray(), activations.Count, vendorData.ToArray(), vendorData.Count, responseBufferPtr, RESPONSE_BUFFER_SIZE, m_errorText);
                    // A code above the buffer size is the size needed. Example: rc 5000 frees the
                    // 4096-byte buffer, allocates 5000, rebuilds both arrays and calls again with
                    // 5000 as the size; the second code is then used directly as the byte count.
                    if (rc > RESPONSE_BUFFER_SIZE)
                    {
                        m_logger?.LogWarning($"NativeFlexeraServer.GenerateCapability Needed response size {rc} > {RESPONSE_BUFFER_SIZE} (current buffersize)" +
                            $" - reallocate");
                        Marshal.FreeHGlobal(responseBufferPtr); // free the memory allocated earlier (too small)!
                        responseBufferPtr = Marshal.AllocHGlobal(rc);
                        // call one more time
                        rc = _generateCapabilityFunction(activations.ToArray(), activations.Count, vendorData.ToArray(), vendorData.Count, responseBufferPtr, rc, m_errorText);
                    }
                    // Negative means failure and leaves null; a code of 0 yields an empty array,
                    // not null.
                    if (rc < 0)
                    {
                        m_logger?.LogError($"NativeFlexeraServer.GenerateCapability rc={rc} error: \"{m_errorText.ToString()}\"");
                    }
                    else
                    {
                        result = new byte[rc];
                        Marshal.Copy(responseBufferPtr, result, 0, rc);
                        m_logger?.LogDebug($"NativeFlexeraServer.GenerateCapability successfully returned {rc} bytes of data");
                    }
                    Marshal.FreeHGlobal(responseBufferPtr);
                }
            }
            else
            {
                m_logger?.LogError("NativeFlexeraServer.GenerateCapability native function==NULL");
            }

            return result;
        }

        public int ProcessCapability(byte[] capabilityResponse)
        {
            int result = -1;
            if (capabilityResponse == null)
            {
                throw new ArgumentNullException(nameof(capabilityResponse));
            }

            if (_processCapabilityFunction != null)
            {
                lock (m_locker)
                {
                    // The delegate takes a pointer, so the bytes are copied into unmanaged memory,
                    // which is freed right after the call; the native side cannot keep using it
                    // afterwards.
                    IntPtr inputBufferPtr = Marshal.AllocHGlobal(capabilityResponse.Length);
                    // copy the data!
                    Marshal.Copy(capabilityResponse, 0, inputBufferPtr, capabilityResponse.Length);

                    result = _processCapabilityFunction(inputBufferPtr, capabilityResponse.Length, m_errorText);
                    if (result < 0)
                    {
                        m_logger?.LogError($"NativeFlexeraServer.ProcessCapability rc={result} error: \"{m_errorText.ToString()}\"");
                    }
                    else
                    {
                        m_logger?.LogDebug($"NativeFlexeraServer.ProcessCapability rc={result}");
                    }

                    Marshal.FreeHGlobal(inputBufferPtr);
                }
            }
            else
            {
                m_logger?.LogError("NativeFlexeraServer.ProcessCapability native function==NULL");
            }

            // Runs outside the lock; with no bound delegate the result stays -1, so no event is
            // sent.
            if (result >= 0)
            {
                m_eventServer?.SendMessage(new LicensesChangedEvent(), EventClientDestinations.All);
            }

            return result;
        }
    }
}
