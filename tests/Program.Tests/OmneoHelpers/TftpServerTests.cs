/*
 * Acts as a TFTP client over loopback UDP against the server. The tests check three cases: a read
 * request for an added file is answered block by block until a short block, a transfer whose OACK
 * is never acknowledged ends with a TimeOut session result, and a name that was never added gets a
 * file-not-found error. Each client binds port 0 so the OS assigns a free port, and the server's
 * address is read back from LocalEndPoint rather than assumed.
 */
using System.Net;
using System.Net.Sockets;
using Ixdalin.Omneo.Helpers.Tftp;

namespace Program.Tests.OmneoHelpers;

public class TftpServerTests
{
    [Fact]
    public void ServesAnAddedFileBlockByBlock()
    {
        // The bytes are i mod 256, so a block delivered out of order would show up in the
        // comparison. With 512-byte blocks the 1000 bytes make one full block of 512 and a last
        // block of 488, and that short block is what stops the loop below.
        byte[] file = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        using TftpServer server = new TftpServer(IPAddress.Loopback, 0);
        TaskCompletionSource<TftpFinishedEventArgs> finished = new TaskCompletionSource<TftpFinishedEventArgs>();
        // TrySetResult rather than SetResult, so a second SessionFinished for the same server
        // cannot throw inside the server's event call.
        server.SessionFinished += (s, e) => finished.TrySetResult(e);
        server.Initialize(1);
        Assert.True(server.AddData("boot.img", file));

        using UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // Without a timeout, a server that never answers would hang the test. With it, Receive
        // throws a SocketException after 5 s and the test fails.
        client.Client.ReceiveTimeout = 5000;
        byte[] request = new TftpRRQMessage("boot.img", "octet").GetMarshalledData();
        client.Send(request, request.Length, server.LocalEndPoint);

        List<byte> received = new List<byte>();
        TftpDataMessage? data;
        do
        {
            // The sender is captured on every receive and the ACK goes back to it, not to
            // LocalEndPoint, because under TFTP a server answers a request from its own transfer
            // port.
            IPEndPoint? from = null;
            data = TftpMessage.Create(client.Receive(ref from)) as TftpDataMessage;
            Assert.NotNull(data);
            received.AddRange(data!.GetData());
            // Each ACK echoes the block id just received; the server waits for it before it sends
            // the next block.
            byte[] ack = new TftpAckMessage(data.BlockId).GetMarshalledData();
            client.Send(ack, ack.Length, from);
        }
        while (data.GetData().Length == 512);

        Assert.Equal(file, received.ToArray());
        // The session result is checked only after the last ACK, because the final short block
        // still needs its acknowledgement before the transfer is complete.
        Assert.True(finished.Task.Wait(5000));
        Assert.Equal(TftpFinishedEventArgs.TftpFinishedState.Success, finished.Task.Result.State);
    }

    [Fact]
    public void UnacknowledgedTransferEndsWithTimeOutAfterItsRetries()
    {
        using TftpServer server = new TftpServer(IPAddress.Loopback, 0);
        TaskCompletionSource<TftpFinishedEventArgs> finished = new TaskCompletionSource<TftpFinishedEventArgs>();
        server.SessionFinished += (s, e) => finished.TrySetResult(e);
        server.Initialize(1, 1);
        server.AddData("boot.img", new byte[100]);

        using UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 5000;
        // A read request that carries an option is answered with an OACK instead of the first data
        // block. Because the client never acknowledges that OACK, no data is ever sent.
        byte[] request = new TftpRRQMessage("boot.img", "octet", 1).GetMarshalledData();
        client.Send(request, request.Length, server.LocalEndPoint);

        // the block is sent again after the first timeout, then the session gives up
        IPEndPoint? from = null;
        Assert.IsType<TftpOAckMessage>(TftpMessage.Create(client.Receive(ref from)));
        Assert.IsType<TftpOAckMessage>(TftpMessage.Create(client.Receive(ref from)));
        // The wait is longer than in the first test to leave room for the retry before the session
        // gives up.
        Assert.True(finished.Task.Wait(10000));
        Assert.Equal(TftpFinishedEventArgs.TftpFinishedState.TimeOut, finished.Task.Result.State);
    }

    [Fact]
    public void RequestForAnUnknownFileIsAnsweredWithFileNotFound()
    {
        using TftpServer server = new TftpServer(IPAddress.Loopback, 0);
        server.Initialize(1);

        using UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 5000;
        byte[] request = new TftpRRQMessage("missing.img", "octet").GetMarshalledData();
        client.Send(request, request.Length, server.LocalEndPoint);

        IPEndPoint? from = null;
        // The `as` cast yields null for any reply that is not an error message, and the NotNull
        // below then fails the test.
        TftpErrorMessage? error = TftpMessage.Create(client.Receive(ref from)) as TftpErrorMessage;
        Assert.NotNull(error);
        Assert.Equal(TftpErrorMessage.ErrorCode.TFTP_ERROR_FILE_NOT_FOUND, error!.Error);
    }
}
