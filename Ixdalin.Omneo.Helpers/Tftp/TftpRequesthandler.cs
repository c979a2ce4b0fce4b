using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;

namespace Ixdalin.Omneo.Helpers.Tftp
{
    /// <summary>
    /// Class representing the tftp request handler. This class handles TFTP_RRQ messages by sending the requested file to the client
    /// </summary>
    internal class TftpRequestHandler : BaseClass
    {
        /// <summary> The maximum size of a message. </summary>
        private const int BUFFSIZE = 1024;
        /// <summary> The default maximum number of retries after a timeout. </summary>
        private const int DEFAULT_RETRIES = 10;
        /// <summary> The socket exception general timeout error code. </summary>
        private const int SOCKETEXCEPTIONTIMEOUTERRORCODE = 10060;
        /// <summary> The default blocksize </summary>
        private const int DEFAULT_BLOCK_SIZE = 512;
        /// <summary> The number of milliseconds to wait for the handling thread to finish </summary>
        private const int THREADJOINTIMEOUT = 2000;

        /// <summary> The connection socket. </summary>
        private Socket m_connection;

        /// <summary> Queue of TFTP_RRQ messages. </summary>
        private BlockingQueue<ReadRequest> m_readRequestQueue;

        /// <summary> The handle queue thread. </summary>
        private Thread m_handleQueueThread;

        /// <summary> True if Tftp service is running. </summary>
        private bool m_bRunning;

        /// <summary> The progress interval in percentages [0-100]. </summary>
        private double m_progressInterval;

        /// <summary> The number of retries after a timeout. </summary>
        private int m_nrRetries;

        /// <summary>
        /// Event describing to whom the progress update must be sent.
        /// </summary>
        public event EventHandler<TftpProgressEventArgs> SessionProgress;
        /// <summary>
        /// Event describing to whom the transfer finished update must be sent.
        /// </summary>
        public event EventHandler<TftpFinishedEventArgs> SessionFinished;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Ixdalin.Omneo.Helpers.Tftp.TftpRequestHandler" /> class.
        /// </summary>
        /// <param name="readRequestQueue"> The read request queue. </param>
        public TftpRequestHandler(BlockingQueue<ReadRequest> readRequestQueue)
        {
            m_readRequestQueue = readRequestQueue;
        }

        /// <summary>
        /// Releases the unmanaged and - optionally - the managed resources.
        /// </summary>
        /// <param name="disposing"> Dispose managed resources if true. </param>
        protected override void Dispose(bool disposing)
        {
            // Teardown runs only for explicit disposal and only once; base.Dispose runs in
            // finally, so it still happens if Teardown throws.
            try
            {
                if (!Disposed)
                {
                    if (disposing)
                    {
                        Teardown();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Initializes the TFTP request handler.
        /// </summary>
        /// <param name="progressInterval"> The interval at which to report file transfer progress (in percentages [0-100]). </param>
        /// <param name="nrRetries"> The number of retries after a timeout. </param>
        public void Initialize(byte progressInterval, int nrRetries)
        {
            // The interval is later used as a modulus on rounded percentages. A 0 would leave no
            // value with a zero remainder and so silence every report, hence it becomes 1; values
            // above 100 become 100, which reports only 0 and 100 percent.
            if (progressInterval == 0)
            {
                m_progressInterval = 1.0;
            }
            else
            {
                if (progressInterval > 100)
                {
                    m_progressInterval = 100.0;
                }
                else
                {
                    m_progressInterval = progressInterval;
                }
            }

            // A zero or negative retry count falls back to DEFAULT_RETRIES (10).
            if (nrRetries > 0)
            {
                m_nrRetries = nrRetries;
            }
            else
            {
                m_nrRetries = DEFAULT_RETRIES;
            }

            // One socket and one thread serve every request, one transfer at a time; later
            // requests wait in the queue until the current transfer ends.
            m_connection = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_handleQueueThread = new Thread(HandleQueue);
            // The flag must be set before Start, or the new thread could read false and leave its
            // loop at once.
            m_bRunning = true;
            m_handleQueueThread.Name = "TftpRequestHandlerHandleQueueThread";
            m_handleQueueThread.Start();
        }

        /// <summary>
        /// Teardown the TFTP request handler.
        /// </summary>
        public void Teardown()
        {
            // The flag is cleared before the socket closes, so the loop does not take up another
            // request after the socket is gone.
            m_bRunning = false;

            if (m_connection != null)
            {
                m_connection.Close();
            }

            if (m_handleQueueThread != null)
            {
                // The thread gets THREADJOINTIMEOUT (2000 ms) to finish on its own before an abort
                // is attempted.
                if (!m_handleQueueThread.Join(THREADJOINTIMEOUT))
                {
                    try
                    {
                        m_handleQueueThread.Abort();
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Thread abort is not available on this runtime.
                    }
                    m_handleQueueThread = null;
                }
            }

            m_connection = null;
        }

        /// <summary>
        /// Handle the queue of TFTP_RRQ messages.
        /// </summary>
        private void HandleQueue()
        {
            // A single BUFFSIZE (1024 byte) buffer is reused for every receive of every session.
            byte[] receiveBuffer = new byte[BUFFSIZE];

            while (m_bRunning)
            {
                try
                {
                    if (m_readRequestQueue != null)
                    {
                        ReadRequest request = m_readRequestQueue.Dequeue();

                        // Check if request is not too old
                        if (request.RequestTime + (long)(request.TimeOut * 1000UL) < request.ElapsedTime)
                        {
                            // Obsolete means RequestTime + TimeOut * 1000 is below ElapsedTime;
                            // for TimeOut 2 the limit is RequestTime + 2000. Such a request gets
                            // no reply and no SessionFinished event.
                            OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "TftpRequestHandler ignore obsolete RRQ from {0} for file {1}", request.EndPoint, request.FileName));
                        }
                        else
                        {
                            // Initiate the TFTP application retry logic and the transfer id itself.

                            ushort expectedAckBlockNumber = 1; // The next expected ACK message block number.

                            bool sessionActive = true; // Initially set the session to active, it will become inactive upon success or upon an unrecoverable error
                            // The retry budget is refilled by every ACK, so it limits consecutive
                            // failures, not failures per transfer.
                            int retries = m_nrRetries;
                            // May later be raised by the tsize/blksize recalculation, or dropped
                            // to DEFAULT_BLOCK_SIZE when the option ack cannot be sent.
                            ushort actualBlockSize = request.BlockSize;
                            // ReceiveTimeout is in milliseconds: a TimeOut of 2 waits 2000 ms for
                            // each reply.
                            m_connection.ReceiveTimeout = request.TimeOut * 1000;
                            IPEndPoint requestEndpoint = request.EndPoint;

                            // The following if-statement checks if the amount of blocks can be maximally 65535, which means
                            // that the modification of the TFTP blocksize option is not needed. In case TSIZE is passed we
                            // will do the blocksize modification as well.
                            if (request.Data.Length < (65535 * request.BlockSize) || (request.Options.ContainsKey("tsize") && request.Options.ContainsKey("blksize"))) // Check whether the file is too big to send or the tsize and blksize options are present
                            {
                                // With any option accepted, the first reply is an option ack,
                                // which the client confirms as ACK 0, so 0 is the first block
                                // number expected.
                                if (request.Options.Count > 0)
                                {
                                    expectedAckBlockNumber = 0;
                                }

                                const double invalidValue = -1.0;
                                double currentProgress = invalidValue;

                                while (sessionActive)
                                {
                                    // Reset to the current peer each pass; ReceiveFrom overwrites
                                    // it with the source of the datagram it reads.
                                    EndPoint sender = requestEndpoint;
                                    bool sent = false;

                                    // Check if options were requested and if the acknowledge was not yet sent. Note that this
                                    // acknowledge is sent only once. All consecutive acknowledge messages from TFTP client need
                                    // to be ignored.
                                    if (request.Options.Count > 0 && expectedAckBlockNumber == 0)
                                    {
                                        // Check for TSIZE option.
                                        if (request.Options.ContainsKey("tsize")) // If so, put the proper tsize in the request options
                                        {
                                            // Put the size of the transfer as an option
                                            request.Options["tsize"] = request.Data.Length.ToString(CultureInfo.InvariantCulture);
                                            // Check whether the file is too big to send.
                                            if (request.Options.ContainsKey("blksize") && request.Data.Length >= (65535 * request.BlockSize))
                                            {
                                                // Recalculate block size. Add 1 byte to compensate for floating point rounding when the division has no remainder
                                                ushort blockSize = (ushort)((request.Data.Length / 65535) + 1);
                                                // Example: 40,000,000 bytes / 65535 = 610, plus 1
                                                // gives 611; 611 * 65535 = 40,041,885, so the file
                                                // fits in 65535 blocks. This value replaces the
                                                // blksize the client asked for.
                                                request.Options["blksize"] = blockSize.ToString(CultureInfo.InvariantCulture);

                                                // Set the temporary blocksize
                                                actualBlockSize = blockSize;
                                            }
                                        }

                                        // Make the TFTP option ack message and send it
                                        TftpOAckMessage oackMessage = new TftpOAckMessage(request.Options);
                                        // A timeout while ACK 0 is awaited leaves the expected
                                        // number at 0, so the option ack is built and sent again
                                        // on the next pass.
                                        byte[] oackData = oackMessage.GetMarshalledData();
                                        // A short SendTo falls back to a transfer without options.
                                        // A SocketException from this SendTo is not caught here;
                                        // the outer handler catches it and stops the thread.
                                        if (oackData.Length == m_connection.SendTo(oackData, requestEndpoint))
                                        {
                                            expectedAckBlockNumber = 0;
                                            sent = true;
                                        }
                                        else
                                        {
                                            // Failed to send oack. Try to proceed without option...
                                            OmneoHelpersLogger.LogWarning("Failed to send option ack, using default values");
                                            actualBlockSize = DEFAULT_BLOCK_SIZE;
                                            expectedAckBlockNumber = 1;
                                        }
                                    }
                                    else
                                    {
                                        // Send the next block of data.
                                        sent = SendData(requestEndpoint, expectedAckBlockNumber, request.Data, actualBlockSize);
                                    }

                                    if (sent)
                                    {
                                        // Confirm if we received the ack. Handle this internal ack handling transparently. Process timeouts separately.
                                        try
                                        {
                                            // Datagrams already queued are drained so that only
                                            // the last one is parsed; earlier ones, ACKs included,
                                            // are discarded.
                                            int bytesReceived = m_connection.ReceiveFrom(receiveBuffer, ref sender);
                                            // Check if there are multiple messages available
                                            while (m_connection.Available > 0)
                                            {
                                                bytesReceived = m_connection.ReceiveFrom(receiveBuffer, ref sender);
                                            }
                                            if (bytesReceived > 0)
                                            {
                                                // Copy only relevant data
                                                byte[] data = new byte[bytesReceived];
                                                Array.Copy(receiveBuffer, data, bytesReceived);
                                                // From here on replies go to the source of the last
                                                // datagram read, even if it is not the original
                                                // requester.
                                                requestEndpoint = (IPEndPoint)sender;

                                                // A datagram Create cannot parse neither ends the
                                                // session nor uses a retry; the next pass resends
                                                // the current block.
                                                TftpMessage message = TftpMessage.Create(data);

                                                if (message != null)
                                                {
                                                    if (TftpMessage.MessageType.TFTP_ACK == message.Type)
                                                    {
                                                        // Extract the block number from the ACK
                                                        TftpAckMessage ackMessage = message as TftpAckMessage;
                                                        retries = m_nrRetries;

                                                        // Example: while expecting 5, an ACK for 4 is a
                                                        // duplicate that keeps 5, so block 5 is resent
                                                        // without a warning; an ACK for 2 logs a warning and
                                                        // restarts from block 3.
                                                        if (ackMessage.Block != expectedAckBlockNumber)
                                                        {
                                                            // Unexpected block number received.
                                                            // Find nearest matching block number
                                                            if (expectedAckBlockNumber != ackMessage.Block + 1)
                                                            {
                                                                OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Got ack for block {0} but currentblock = {1} (Endpoint {2})", ackMessage.Block, expectedAckBlockNumber, requestEndpoint));
                                                            }
                                                            expectedAckBlockNumber = (ushort)(ackMessage.Block + 1);
                                                        }
                                                        else
                                                        {
                                                            // Go to next data block
                                                            expectedAckBlockNumber++;
                                                        }

                                                        // Report progress.
                                                        double actualProgress = Math.Round(Math.Min(((100.0 * FileOffset(expectedAckBlockNumber, actualBlockSize)) / request.Data.Length), 100.0), 0);
                                                        // Progress is the share of the file before the next
                                                        // block, capped at 100 and rounded: 1000 bytes,
                                                        // 512-byte blocks and block 2 next give 51.2,
                                                        // reported as 51 only if that is a multiple of
                                                        // m_progressInterval and differs from the last
                                                        // report.
                                                        if ((0 == (actualProgress % m_progressInterval)) && (actualProgress != currentProgress))
                                                        {
                                                            currentProgress = actualProgress;
                                                            if (null != SessionProgress)
                                                            {
                                                                SessionProgress(this, new TftpProgressEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, currentProgress));
                                                            }
                                                        }

                                                        // Check for end of transmission.
                                                        if (FileOffset(expectedAckBlockNumber, actualBlockSize) > request.Data.Length)
                                                        {
                                                            // The session ends once the next block would start
                                                            // beyond the file. A 1024-byte file in 512-byte
                                                            // blocks sends block 3 empty and ends on its ACK,
                                                            // when offset 1536 exceeds 1024.
                                                            if (null != SessionFinished)
                                                            {
                                                                SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.Success));
                                                            }
                                                            sessionActive = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any message other than ACK, for example an ERROR
                                                        // from the client, ends the session as
                                                        // NoAckreceived.
                                                        if (null != SessionFinished)
                                                        {
                                                            SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.NoAckreceived));
                                                        }
                                                        OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "Received unexpected message {0} from {1}. Closing connection", message.Type, requestEndpoint));
                                                        sessionActive = false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An empty datagram counts as a failed attempt, the
                                                // same as a timeout.
                                                OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "No bytes received: retries left={0} (Endpoint {1})", retries, requestEndpoint));
                                                if (retries <= 0)
                                                {
                                                    sessionActive = false;
                                                    if (null != SessionFinished)
                                                    {
                                                        SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.TimeOut));
                                                    }
                                                }
                                                retries--;
                                            }
                                        }
                                        catch (SocketException sex)
                                        {
                                            // 10060 is the value of SocketError.TimedOut, raised
                                            // when ReceiveTimeout expires. Since the check comes
                                            // before the decrement, 10 retries end the session at
                                            // the 11th consecutive timeout.
                                            if ((int)sex.SocketErrorCode == SOCKETEXCEPTIONTIMEOUTERRORCODE)
                                            {
                                                OmneoHelpersLogger.LogInfo(string.Format(CultureInfo.InvariantCulture, "Ack receive timeout; retries left={0} (Endpoint {1}, file {2})", retries, requestEndpoint, request.FileName));
                                                if (retries <= 0)
                                                {
                                                    sessionActive = false;
                                                    if (null != SessionFinished)
                                                    {
                                                        SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.TimeOut));
                                                    }
                                                }
                                                retries--;
                                            }
                                            else
                                            {
                                                // Other socket errors end the session without a
                                                // SessionFinished event.
                                                OmneoHelpersLogger.LogWarning(string.Format(CultureInfo.InvariantCulture, "TftpRequestHandler Receive SocketException {0} while communicating with {1}: {2}", sex.ErrorCode, requestEndpoint, sex));
                                                sessionActive = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Some error occurred while sending data
                                        if (null != SessionFinished)
                                        {
                                            // SendData also reports failure when the next block
                                            // would start beyond the file end or the socket is
                                            // gone.
                                            SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.UnknownFailure));
                                        }
                                        sessionActive = false;
                                    }
                                } /* while (sessionActive) */
                            }
                            else
                            {
                                // File is too big to send. TFTP blocksize option cannot be increased.
                                if (null != SessionFinished)
                                {
                                    // For a BlockSize of 512, a file of 33,553,920 bytes (65535 *
                                    // 512) or more ends up here unless the client sent both tsize
                                    // and blksize.
                                    SessionFinished(this, new TftpFinishedEventArgs(requestEndpoint.Address.ToString(), requestEndpoint.Port, request.FileName, TftpFinishedEventArgs.TftpFinishedState.UnknownFailure));
                                }
                                sessionActive = false;
                            }
                        }
                    }
                    else
                    {
                        m_bRunning = false;
                    }
                }
                catch (InvalidOperationException)
                {
                    // This happens when Omneo switches to low power mode. Runtime closes socket
                    // during readrequestqueue operation.
                    m_bRunning = false;
                }
                catch (SocketException sex)
                {
                    // This happens when Omneo switches to low power mode. Runtime closes socket
                    // during TftpRequest handling operation.
                    OmneoHelpersLogger.LogError(string.Format(CultureInfo.InvariantCulture, "TftpRequestHandler SocketException {0}: {1}", sex.ErrorCode, sex));
                    m_bRunning = false;
                }
            }
        }

        /// <summary>
        /// Transmit the required data package from the file data array.
        /// </summary>
        /// <param name="endpoint"> The TFTP peer. </param>
        /// <param name="blockNumber"> The package number to transmit. </param>
        /// <param name="data"> The file data. </param>
        /// <param name="blockSize"> The actual blocksize used </param>
        /// <returns> True if successful, else false. </returns>
        private bool SendData(EndPoint endpoint, int blockNumber, byte[] data, ushort blockSize)
        {
            bool success = false;
            // An offset equal to the data length is allowed and yields an empty block, which ends
            // the transfer when the file length is a multiple of blockSize.
            int fileOffset = FileOffset(blockNumber, blockSize);

            if (fileOffset <= data.Length)
            {
                // Example: with 1000 bytes and 512-byte blocks, block 2 starts at 512 and carries
                // 488 bytes.
                byte[] block = new byte[Math.Min(blockSize, data.Length - fileOffset)];
                Array.Copy(data, fileOffset, block, 0, block.Length);

                TftpDataMessage tftpData = new TftpDataMessage((ushort)blockNumber, block);

                try
                {
                    if (null != m_connection)
                    {
                        m_connection.SendTo(tftpData.GetMarshalledData(), endpoint);
                        success = true;
                    }
                }
                catch (SocketException)
                {
                    // Socket already closed or an error occurred
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Calculate the offset to the first byte of a certain block of data.
        /// </summary>
        /// <param name="blockNr"> The block number [1-65535]. </param>
        /// <param name="blockSize"> Size of the block used. </param>
        /// <returns> The file offset. </returns>
        private static int FileOffset(int blockNr, ushort blockSize)
        {
            // Blocks are numbered from 1: block 1 starts at 0, and block 3 of 512 bytes starts at
            // 1024.
            return ((blockNr - 1) * blockSize);
        }
    }
}
