namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    /// <summary>
    /// The message requests the protocol version of the panel (CE-NPA-01 PTI-MID-2)
    /// 
    /// Panel will return 9 bytes in a ProtocolVersion message.
    /// </summary>
    internal class Mode2ReqProtocolVersion : BGSeriesControlPanelCommand
    {
        /// <summary>
        /// No payload is sent; the request is just the base command bytes.
        /// </summary>
        public override byte Length { get { return base.Length; } }

        public override byte[] Marshal
        {
            get
            {
                return base.Marshal;
            }
        }


        public Mode2ReqProtocolVersion()
            :
            base(BGSeriesControlPanelCommandType.Mode2ReqProtocolVersionType)
        {
        }

        public override string ParseResponse(byte[] response)
        {
            string retVal = string.Empty;
            return retVal;
        }
    }
}
