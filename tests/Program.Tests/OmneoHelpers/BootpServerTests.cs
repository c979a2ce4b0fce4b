/*
 * Starts the BOOTP server inside the first of two network namespaces linked by a veth pair. From
 * the second namespace it sends a request the way a device with no address does, by broadcast from
 * port 68 to 67. The test checks that the broadcast reply carries the request's transaction id,
 * its hardware address and an assigned address. It also checks that the server raised BootRequest
 * with the same outcome. In the second case a truncated copy of the request goes first and must
 * not stop the server from answering.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ixdalin.Omneo.Helpers.Bootp;

namespace Program.Tests.OmneoHelpers;

public class BootpServerTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AnswersARequestWithAFreeAddressByBroadcast(bool truncatedRequestFirst)
    {
        using NetworkNamespaces namespaces = new NetworkNamespaces();
        PhysicalAddress mac = PhysicalAddress.Parse("00-1C-44-01-02-03");
        TaskCompletionSource<BootpRequestEventArgs> notified = new TaskCompletionSource<BootpRequestEventArgs>();

        using BootpServer server = NetworkNamespaces.RunIn(NetworkNamespaces.First, () =>
        {
            // Made inside the first namespace, so its socket lives there and only hears the veth
            // link.
            BootpServer bootp = new BootpServer(60, IPAddress.Parse("10.77.0.1"));
            // TrySetResult keeps only the first event, the one for the full request.
            bootp.BootRequest += (s, e) => notified.TrySetResult(e);
            bootp.Initialize();
            return bootp;
        });

        BootpMessage? reply = NetworkNamespaces.RunIn(NetworkNamespaces.Second, () =>
        {
            // as a device without an address asks: broadcast, out of its interface (SOL_SOCKET, SO_BINDTODEVICE)
            using UdpClient client = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
            client.Client.SetRawSocketOption(1, 25, System.Text.Encoding.ASCII.GetBytes("prgtest-veth-b\0"));
            client.Client.Bind(new IPEndPoint(IPAddress.Any, 68));
            client.Client.ReceiveTimeout = 5000;
            // Transaction id 4711 is what the reply must echo back.
            byte[] request = new BootpRequestMessage(BootpMessage.HardwareType.Ethernet, 4711, 0, mac, 0, 3, null).GetMarshalledData();
            if (truncatedRequestFirst)
            {
                // cut off after the seconds field: the server drops it and stays up for the whole request
                client.Send(request, 10, new IPEndPoint(IPAddress.Broadcast, 67));
            }
            client.Send(request, request.Length, new IPEndPoint(IPAddress.Broadcast, 67));
            IPEndPoint? from = null;
            // Receive throws after the five-second timeout if no reply comes, so a silent server
            // fails the test.
            return BootpMessage.Create(client.Receive(ref from));
        });

        BootpReplyMessage answer = Assert.IsType<BootpReplyMessage>(reply);
        Assert.Equal(4711, answer.TransactionId);
        Assert.Equal(mac, answer.HardwareAddress);
        Assert.Equal(IPAddress.Parse("10.0.0.1"), answer.AssignedClientAddress);
        // The event may be raised on another thread, so the test waits for it with a timeout.
        Assert.True(notified.Task.Wait(5000));
        Assert.Equal(BootpRequestState.Successful, notified.Task.Result.State);
        Assert.Equal("10.0.0.1", notified.Task.Result.AssignedAddress);
    }
}
