using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// Onvif camera connection changed event arguments.
    /// </summary>
    public class OnvifCameraConnectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// All fields are readonly and set only in the constructor, so an instance cannot change
        /// after it is raised, and handlers may keep or share it.
        /// </summary>
        private readonly bool m_bConnected;
        private readonly OnvifCommunicationError m_error;
        private readonly string m_name;
        private readonly string m_hostName;

        /// <summary>
        /// Gets the adapter name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the host name or ip address.
        /// </summary>
        public string HostName
        {
            get { return m_hostName; }
        }

        /// <summary>
        /// Gets a value indicating whether true if connection is established, otherwise false.
        /// </summary>
        public bool Connected
        {
            get { return m_bConnected; }
        }

        /// <summary>
        /// Gets an onvif error code.
        /// </summary>
        public OnvifCommunicationError ErrorCode
        {
            get { return m_error; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnvifCameraConnectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="name">The adapter name.</param>
        /// <param name="hostOrIp">The host name or ip inforamtion.</param>
        /// <param name="bConnected">A value indicating whether the connection is established.</param>
        /// <param name="errorCode">An onvif error code.</param>
        public OnvifCameraConnectionChangedEventArgs(string name, string hostOrIp, bool bConnected, OnvifCommunicationError errorCode)
        {
            // Values are stored as given without checks, so the name and host may be null or empty
            // here.
            m_name = name;
            m_hostName = hostOrIp;
            m_bConnected = bConnected;
            // No check ties the error code to the connected flag, so any combination is accepted
            // as passed.
            m_error = errorCode;
        }
    }
}
