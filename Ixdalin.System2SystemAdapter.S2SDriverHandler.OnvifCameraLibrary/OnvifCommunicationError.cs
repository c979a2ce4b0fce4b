namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Result of a request to an ONVIF device.
    /// </summary>
    public enum OnvifCommunicationError
    {
        /// <summary>
        /// The device answered the request.
        /// </summary>
        NoError = 0,

        /// <summary>
        /// The request failed for a reason that is not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device does not know or support the requested action.
        /// </summary>
        ActionError,

        /// <summary>
        /// The device refused the credentials (SOAP fault NotAuthorized).
        /// </summary>
        AuthorizationFailure,

        /// <summary>
        /// The device refused the connection.
        /// </summary>
        ConnectionRefused,

        /// <summary>
        /// The device answered with an HTTP error and no SOAP fault.
        /// </summary>
        HttpError,

        /// <summary>
        /// An exception inside this library.
        /// </summary>
        InternalError,

        /// <summary>
        /// The request was canceled (timeout or shutdown).
        /// </summary>
        MessageCanceled,

        /// <summary>
        /// The device did not answer in time.
        /// </summary>
        MessageTimeout,

        /// <summary>
        /// Reading the answer took too long.
        /// </summary>
        ReaderTimeout,

        /// <summary>
        /// The device reported an internal error (out of memory, critical error).
        /// </summary>
        RemoteDeviceError,

        /// <summary>
        /// The device answered with another SOAP fault.
        /// </summary>
        SoapError,

        /// <summary>
        /// The message type has no SOAP action.
        /// </summary>
        UnknownMessageType
    }
}
