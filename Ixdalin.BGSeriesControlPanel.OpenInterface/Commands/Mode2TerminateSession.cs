/*
 * Defines the end-session command and renders its four-byte reply as text: Ack, a NAK with its
 * reason, or Unknown!
 */
using System.Globalization;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface.Commands
{
    public class Mode2TerminateSession : BGSeriesControlPanelCommand
    {
        public Mode2TerminateSession() : base(BGSeriesControlPanelCommandType.Mode2TerminateSessionType)
        {
        }

        public override string ParseResponse(byte[] response)
        {
            string result = string.Empty;
            // A reply that is null or not exactly four bytes yields an empty string; byte 2 holds
            // the response marker and byte 3 the NAK reason.
            if ((response != null) && (response.Length == 4))
            {
                switch (response[2])
                {
                  case (byte)ResponseType.Ack:
                    result = "Ack";
                    break;
                  case (byte)ResponseType.NAck:
                    result = string.Format(CultureInfo.CurrentCulture, "NAK error = {0}", (NAKResponse)response[3]);
                    break;
                  default:
                    result = "Unknown!";
                    break;
                }
            }

            return result;
        }
    }

}
