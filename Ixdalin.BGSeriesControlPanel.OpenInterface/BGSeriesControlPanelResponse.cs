using System;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface
{
    /// <summary>
    /// This class encapsulates a single Ixdalin IntrusionClient protocol Command.
    /// </summary>
    public class BGSeriesControlPanelResponse
    {
        // Byte offset to response marker in rawArray
        public const int BGSeriesControlPanelResponseBaseLength = 3;
        /// <summary>
        /// Value of command  type that generated this Response instance
        /// </summary>
        BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType m_commandType;
        /// <summary>
        /// Value of the Acknowledge or Negative Acknowledgement indicator from the IntrusionClient.
        /// </summary>
        ResponseType m_responseType;
        /// <summary>
        /// Value of the negative acknowledgement error indicator from the IntrusionClient.
        /// </summary>
        NakErrorType m_errorType;
        /// <summary>
        /// Holds the raw byte array received from the IntrusionClient.
        /// </summary>
        byte[] m_rawData = new byte[1];

        /// <summary>True if the message received from the IntrusionClient indicated and Acknowledge response, 
        /// false otherwise.</summary>
        public bool ValidResponse
        {
            // Any type byte other than NAck counts as valid, including values ResponseType does
            // not name.
            get { return m_responseType != ResponseType.NAck; }
        }

        /// <summary>Error indicator from the IntrusionClient.<para>Only valid if ValidResponse is false</para></summary>
        public NakErrorType ErrorType
        {
            // Keeps its default value for an ACK, for a NAK shorter than four bytes, and for a
            // response that failed the constructor's checks.
            get { return m_errorType; }
        }

        /// <summary>The ACK or NAK indicator in the response</summary>
        public ResponseType Type
        {
            get { return m_responseType; }
        }

        /// <summary>A copy of the raw data, received by the Intrusion IntrusionClient socket connection, that indicated the command response.</summary>
        public byte[] Data
        {
            // Returns the internal array itself, so a caller that changes it changes this
            // response.
            get { return m_rawData; }
        }

        /// <summary>Length in bytes of the response</summary>
        public virtual byte Length
        {
            // Header, length byte and type byte; subclasses add their payload length to this.
            get { return 3; }
        }

        /// <summary>
        /// The full command message with headers and data.
        /// </summary>
        public virtual byte[] Marshal
        {
            //Mode2Response Header, Resp_Len, RspCommType
            get { return new byte[]{ 0x01,(byte)(this.Length-2),(byte)m_responseType};}
        }

        /// <summary>
        /// Constructor taking the type and response indication.
        /// </summary>
        /// <param name="type">The command type that this response is for.</param>
        /// <param name="responseType">The Acknowledge or Negative Acknowledgement indicator from the IntrusionClient.</param>
        /// <param name="nakErrorType">The Negative Acknowledgement reason</param>
        protected BGSeriesControlPanelResponse(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType type, ResponseType responseType, NakErrorType nakErrorType)
        {
            // Used to build a response locally; m_rawData stays one byte, so ToString shows that
            // byte rather than a real answer.
            m_commandType = type;
            m_responseType = responseType;
            m_errorType = nakErrorType;
        }

        /// <summary>
        /// Constructor taking the command and raw response data from IntrusionClient.
        /// </summary>
        /// <param name="cmd">The command that generated this response.</param>
        /// <param name="rawAnswer">The raw byte response data received from the IntrusionClient.</param>
        protected BGSeriesControlPanelResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
        {
            // At least three bytes are needed so that index 2 exists; otherwise every field keeps
            // its default.
            if ((cmd != null) && (rawAnswer != null) && (rawAnswer.Length > BGSeriesControlPanelResponseBaseLength - 1))
            {
                m_commandType = cmd.CommandType;
                // The byte is cast unchecked, so an unknown value is kept as it is.
                m_responseType = (ResponseType)rawAnswer[BGSeriesControlPanelResponseBaseLength - 1];

                // if NAK capture error type and residual data.
                if (m_responseType == ResponseType.NAck)
                {
                    // A NAK without a fourth byte leaves m_errorType at its default.
                    if (rawAnswer.Length > BGSeriesControlPanelResponseBaseLength)
                    {
                        m_errorType = (NakErrorType)rawAnswer[BGSeriesControlPanelResponseBaseLength];
                    }
                }
				
                // Copied so that later reuse of the caller's buffer does not change this response.
                m_rawData = new byte[rawAnswer.Length];
                Buffer.BlockCopy(rawAnswer, 0, m_rawData, 0, rawAnswer.Length);
            }
        }

        /// <summary>
        /// Outputs a string that represents the data in the Response
        /// </summary>
        /// <returns>A string representing the Response to a given command.</returns>
        public override string ToString()
        {
            if (m_responseType == ResponseType.NAck)
            {
                // Reads the code from m_rawData rather than m_errorType, so a response built with
                // the typed constructor shows Undefined here.
                NakErrorType nakType = (m_rawData.Length > BGSeriesControlPanelResponseBaseLength) ? (NakErrorType)m_rawData[BGSeriesControlPanelResponseBaseLength] : NakErrorType.Undefined;
                // BitConverter gives "01-02-03", and the replace plus the leading "0x" turn that
                // into "0x01, 0x02, 0x03".
                return (string.Format(global::System.Globalization.CultureInfo.CurrentCulture, "IntrusionResponse Response to \"{0}\", Type = {1}, ErrCode = {2} Length = {3} bytes: 0x{4}", m_commandType, m_responseType, nakType, m_rawData.Length, System.BitConverter.ToString(m_rawData).Replace("-", ", 0x")));
            }

            return (string.Format(global::System.Globalization.CultureInfo.CurrentCulture, "IntrusionResponse Response to \"{0}\", Type = {1}, Length = {2} bytes: 0x{3}", m_commandType, m_responseType, m_rawData.Length, System.BitConverter.ToString(m_rawData).Replace("-", ", 0x")));
        }

        /// <summary>
        /// Creates a BaseResponse object for the given Intrusion Client command and raw Intrusion Panel response.
        /// </summary>
        /// <param name="cmd">Intrusion Panel command object</param>
        /// <param name="rawAnswer">Intrusion Panel raw response data</param>
        /// <returns>a BaseResponse object with the data in this raw array</returns>
        /// <exception cref="NotImplementedException">The command type is not recognized</exception>
        public static BGSeriesControlPanelResponse CreateResponse(BGSeriesControlPanelCommand cmd, byte[] rawAnswer)
        {
            // Stays null when cmd or rawAnswer is null, the answer is shorter than three bytes, or
            // byte 0 is not 0x01, so callers must check for null.
            BGSeriesControlPanelResponse response = null;

            // validate the raw data array
            if ((cmd != null) && (rawAnswer != null) && (rawAnswer.Length >= 3) && (rawAnswer[0] == 0x01))
            {
                // The subclass is chosen by the type of the command that was sent, not by any byte
                // in the answer.
                switch (cmd.CommandType)
                {
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2WhatAreYouType:
                        response = new Mode2WhatAreYouResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2TerminateSessionType:
                        response = new Mode2TerminateSessionResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2PasscodeType:
                        response = new Mode2PasscodeResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqProtocolVersionType:
                        response = new Mode2ReqProtocolVersionResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelDateTimeType:
                        response = new Mode2ReqPanelDateTimeResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqRawHistoryEventsType:
                        response = new Mode2ReqRawHistoryEventsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SilenceBellsType:
                        response = new Mode2SilenceBellsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredAreasType:
                        response = new Mode2ReqConfiguredAreasResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqAreaStatusType:
                        response = new Mode2ReqAreaStatusResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ArmPanelAreasType:
                        response = new Mode2ArmPanelAreasResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredDoorsType:
                        response = new Mode2ReqConfiguredDoorsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqDoorTextType:
                        response = new Mode2ReqDoorTextResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredPointsType:
                        response = new Mode2ReqConfiguredPointsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointsInAreaType:
                        response = new Mode2ReqPointsInAreaResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqFaultedPointsType:
                        response = new Mode2ReqFaultedPointsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqOutputTextType:
                        // The output, point and area text requests are answered by the v2 response
                        // classes.
                        response = new Mode2ReqOutputTextv2Response(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointTextType:
                        response = new Mode2ReqPointTextv2Response(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqAreaTextType:
                        response = new Mode2ReqAreaTextv2Response(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointStatusType:
                        response = new Mode2ReqPointStatusResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPointStatusExtType:
                        response = new Mode2ReqPointStatusExtResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetSubscriptionsType:
                        response = new Mode2SetSubscriptionsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqRawHistoryEventsExtType:
                        response = new Mode2ReqRawHistoryEventsExtResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqOverallConfigChecksum:
                        response = new Mode2ReqOverallConfigChecksumResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqConfiguredOutputsType:
                        response = new Mode2ReqConfiguredOutputsResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelSystemStatusType:
                        response = new Mode2ReqPanelSystemStatusResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputStateType:
                        response = new Mode2SetOutputStateResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPanelDateTimeType:
                        response = new Mode2SetPanelDateTimeResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPanelCapacitiesType:
                        response = new Mode2ReqPanelCapacitiesResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2ReqPermissionForPanelActionType:
                        response = new Mode2ReqPermissionForPanelActionResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetAreaTextType:
                        response = new Mode2SetAreaTextResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorTextType:
                        response = new Mode2SetDoorTextResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetDoorStateType:
                        response = new Mode2SetDoorStateResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetOutputTextType:
                        response = new Mode2SetOutputTextResponse(cmd, rawAnswer);
                        break;
                    case BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Mode2SetPointTextType:
                        response = new Mode2SetPointTextResponse(cmd, rawAnswer);
                        break;
                    default:
                        // A command type with no case here throws even when the answer is well
                        // formed.
                        throw new NotImplementedException("Command Not yet implemented");
                }
            }

            return response;
        }

        /// <summary>
        /// attempts to parse an array of bytes as a null terminated string. 
        /// </summary>
        /// <param name="rawByteArray">an array of bytes in Lsb order.</param>
        /// <param name="startIndex">Offset into the array to the start of the data.</param>
        /// <returns>A string containing the bytes up to the first zero, or an empty string if no zero is found.</returns>
        protected static string GetStringFrom(byte[] rawByteArray, int startIndex)
        {
            // The terminator is found by a forward scan from startIndex and is not part of the
            // result.
            if (rawByteArray == null)
            {
                throw new ArgumentNullException("rawByteArray");
            }

            string token = string.Empty; ;
            int index = startIndex;
            bool zeroFound = false;

            // look for zero terminator.
            while (!zeroFound)
            {
                // A start index at or past the end, or a run with no zero byte, yields an empty
                // string even when data bytes exist.
                if (index >= rawByteArray.Length)
                {
                    break;
                }

                if (rawByteArray[index] == (byte)0)
                {
                    zeroFound = true;
                }
                else
                {
                    index++;
                }
            }

            // create string from start to zero.
            if (zeroFound)
            {
                // Example: bytes 0x41, 0x42, 0x00 read from index 0 decode to "AB", a length of 2.
                token = System.Text.Encoding.UTF8.GetString(rawByteArray, startIndex, index - startIndex);
            }

            return (token);
        }
    }
}
