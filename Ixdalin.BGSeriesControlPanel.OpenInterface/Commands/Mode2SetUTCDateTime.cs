using System.Linq;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// Set the panel UTC date and time (PTI-MID-2 0x58)
    /// Set UTC Date Time will return an ACK complete
    /// </summary>
    internal class Mode2SetUTCDateTime : BGSeriesControlPanelCommand
    {
        private byte m_utcMSB;
        private byte[] m_utcMiddle;
        private byte m_utcLSB;
        
        /// <summary>
        /// The middle array's size is not fixed here, so the payload is its length plus the two
        /// single bytes.
        /// </summary>
        public override byte Length { get { return (byte)(base.Length + 1 + m_utcMiddle.Length + 1); } }

        public override byte[] Marshal
        {
            get
            {
                // Wire order is the MSB, then the middle bytes in array order, then the LSB; a
                // three-byte middle gives five payload bytes.
                return base.Marshal.Concat(new byte[] {m_utcMSB}).Concat(m_utcMiddle).Concat(new byte[]{m_utcLSB}).ToArray();
            }
        }

        /// <summary>
        /// Constructor that takes the bytes of the UTC date and time
        /// </summary>
        /// <param name="utcMSB">utcMSB</param>
        /// <param name="utcMiddle">utcMiddle</param>
        /// <param name="utcLSB">utcLSB</param>
        public Mode2SetUTCDateTime(byte utcMSB, byte[] utcMiddle, byte utcLSB)
            :
            base(BGSeriesControlPanelCommandType.Mode2SetUTCDateTimeType)
        {
            m_utcMSB = utcMSB;
            // Kept by reference, so later changes to the caller's array alter the bytes sent.
            m_utcMiddle = utcMiddle;
            m_utcLSB = utcLSB;
        }

        public override string ParseResponse(byte[] response)
        {
            string retVal = string.Empty;
            return retVal;
        }
    }
}
