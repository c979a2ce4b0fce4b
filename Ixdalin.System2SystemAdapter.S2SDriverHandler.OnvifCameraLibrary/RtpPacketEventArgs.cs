using System;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary
{
    /// <summary>
    /// A complete RTP payload received on an RTSP stream.
    /// </summary>
    public class RtpPacketEventArgs : EventArgs
    {
        /// <summary>
        /// Every field is set only in the constructor and exposed read-only, so all handlers that
        /// receive one instance see the same values.
        /// </summary>
        private readonly bool m_bCompleted;
        private readonly uint m_timestamp;
        /// <summary>
        /// This is the size of the last interleaved frame, not of Payload, and as a ushort it
        /// ranges from 0 to 65535.
        /// </summary>
        private readonly ushort m_size;
        private readonly uint m_ssrc;
        private readonly string m_payload;

        /// <summary>
        /// Gets a value indicating whether the marker bit closed the payload.
        /// </summary>
        public bool Completed
        {
            get { return m_bCompleted; }
        }

        /// <summary>
        /// Gets the RTP timestamp.
        /// </summary>
        public uint Timestamp
        {
            get { return m_timestamp; }
        }

        /// <summary>
        /// Gets the size of the last interleaved frame.
        /// </summary>
        public ushort Size
        {
            get { return m_size; }
        }

        /// <summary>
        /// Gets the synchronization source identifier.
        /// </summary>
        public uint SSRC
        {
            get { return m_ssrc; }
        }

        /// <summary>
        /// Gets the payload.
        /// </summary>
        public string Payload
        {
            get { return m_payload; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtpPacketEventArgs"/> class.
        /// </summary>
        public RtpPacketEventArgs(bool completed, uint timestamp, ushort size, uint ssrc, string payload)
        {
            m_bCompleted = completed;
            m_timestamp = timestamp;
            m_size = size;
            m_ssrc = ssrc;
            m_payload = payload;
        }
    }
}
