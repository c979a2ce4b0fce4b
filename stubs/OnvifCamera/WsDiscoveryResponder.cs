// Part of the ONVIF camera stand-in: it answers WS-Discovery probes. Listens on UDP 3702 for the multicast group
// 239.255.255.250 (on the interface of the given local address), answers a Probe for an ONVIF NetworkVideoTransmitter
// (or for any type) with a ProbeMatch sent back to the prober, says Hello on Start and Bye on Stop, all for one device:
// its endpoint uuid, XAddrs and scopes. WS-Discovery 2005/04 over SOAP 1.2, as ONVIF uses it.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace OnvifCameraStandIn
{
    /// <summary>
    /// Answers WS-Discovery probes for one device: Start joins the multicast group on the chosen
    /// interface and runs ReceiveAsync in the background, which hands each datagram to Answer.
    /// Answer parses it as SOAP and, for a Probe naming no types or a matching type, unicasts a
    /// ProbeMatch built from Device and Envelope. Start and Stop send Hello and Bye through
    /// Announce, which uses the same lock-guarded socket and AppSequence counter.
    /// </summary>
    public sealed class WsDiscoveryResponder : IDisposable
    {
        private const int Port = 3702;
        private const string Soap = "http://www.w3.org/2003/05/soap-envelope";
        private const string Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private const string Discovery = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private const string OnvifNetwork = "http://www.onvif.org/ver10/network/wsdl";
        private static readonly IPAddress Group = IPAddress.Parse("239.255.255.250");

        private readonly object m_lock = new();
        private readonly string m_xAddrs;
        private readonly string m_scopes;
        private readonly string m_endpoint;
        private readonly long m_instanceId = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private long m_messageNumber;
        private UdpClient? m_socket;
        private CancellationTokenSource? m_cancel;

        /// <param name="xAddrs">The device service address(es), space separated, e.g. http://10.0.0.2:8080/onvif/device_service.</param>
        /// <param name="scopes">The scopes, space separated (onvif://www.onvif.org/name/..., hardware/..., MAC/...).</param>
        /// <param name="endpointUuid">The device's endpoint uuid; a new one if not given.</param>
        public WsDiscoveryResponder(string xAddrs, string scopes, Guid? endpointUuid = null)
        {
            m_xAddrs = xAddrs;
            m_scopes = scopes;
            m_endpoint = "urn:uuid:" + (endpointUuid ?? Guid.NewGuid()).ToString();
        }

        /// <summary>The device's endpoint reference address (urn:uuid:...).</summary>
        public string EndpointAddress => m_endpoint;

        /// <summary>Written for each probe answered and each Hello/Bye sent.</summary>
        public event Action<string>? Log;

        /// <summary>
        /// Starts listening on the interface of <paramref name="localAddress"/> (the socket is made on the calling thread)
        /// and says Hello.
        /// </summary>
        public void Start(IPAddress localAddress)
        {
            lock (m_lock)
            {
                if (m_socket != null)
                {
                    return;
                }
                var socket = new UdpClient(AddressFamily.InterNetwork);
                socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
                socket.JoinMulticastGroup(Group, localAddress);
                socket.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localAddress.GetAddressBytes());
                m_socket = socket;
                m_cancel = new CancellationTokenSource();
                _ = Task.Run(() => ReceiveAsync(socket, m_cancel.Token));
            }
            Announce("Hello", $"<d:Hello>{Device()}</d:Hello>");
        }

        /// <summary>Says Bye and stops listening.</summary>
        public void Stop()
        {
            lock (m_lock)
            {
                if (m_socket == null)
                {
                    return;
                }
            }
            Announce("Bye", $"<d:Bye><a:EndpointReference><a:Address>{m_endpoint}</a:Address></a:EndpointReference></d:Bye>");
            lock (m_lock)
            {
                m_cancel?.Cancel();
                m_socket?.Dispose();
                m_socket = null;
            }
        }

        public void Dispose() => Stop();

        private async Task ReceiveAsync(UdpClient socket, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                UdpReceiveResult received;
                try
                {
                    received = await socket.ReceiveAsync(cancel);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException || ex is SocketException)
                {
                    return;
                }
                try
                {
                    Answer(received.Buffer, received.RemoteEndPoint, socket);
                }
                catch (Exception ex) when (ex is XmlException || ex is SocketException)
                {
                    Log?.Invoke($"ws-discovery: ignored a datagram from {received.RemoteEndPoint}: {ex.Message}");
                }
            }
        }

        private void Answer(byte[] datagram, IPEndPoint prober, UdpClient socket)
        {
            XElement? envelope = XDocument.Parse(Encoding.UTF8.GetString(datagram)).Root;
            // Only Probe is handled here; a Resolve gets no ResolveMatches, though a WS-Discovery
            // target service answers a Resolve for its own endpoint.
            XElement? probe = envelope?.Element(XName.Get("Body", Soap))?.Element(XName.Get("Probe", Discovery));
            if (probe == null)
            {
                return;
            }
            // Any Scopes and MatchBy in the Probe are never read, so a probe limited to scopes
            // this device lacks is still answered; WS-Discovery has a target service answer only
            // when both types and scopes match.
            string types = probe.Element(XName.Get("Types", Discovery))?.Value.Trim() ?? string.Empty;
            if (types.Length > 0 && !types.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(t => IsOurType(probe, t)))
            {
                return;
            }
            string messageId = envelope!.Element(XName.Get("Header", Soap))?.Element(XName.Get("MessageID", Addressing))?.Value ?? string.Empty;
            string header = $"<a:MessageID>uuid:{Guid.NewGuid()}</a:MessageID><a:RelatesTo>{SecurityElement.Escape(messageId)}</a:RelatesTo>" +
                            $"<a:To>{Addressing}/role/anonymous</a:To><a:Action>{Discovery}/ProbeMatches</a:Action>{AppSequence()}";
            byte[] match = Envelope(header, $"<d:ProbeMatches><d:ProbeMatch>{Device()}</d:ProbeMatch></d:ProbeMatches>");
            // The ProbeMatch is sent at once, while WS-Discovery has a target service wait a
            // random delay before replying to a multicast probe.
            socket.Send(match, match.Length, prober);
            Log?.Invoke($"ws-discovery: answered a probe from {prober}");
        }

        /// <summary>dn:NetworkVideoTransmitter or tds:Device (by namespace), or the plain local name.</summary>
        private static bool IsOurType(XElement probe, string type)
        {
            string[] parts = type.Split(':', 2);
            string local = parts[^1];
            XNamespace? ns = parts.Length == 2 ? probe.GetNamespaceOfPrefix(parts[0]) : null;
            return (local == "NetworkVideoTransmitter" && (ns == null || ns.NamespaceName == OnvifNetwork)) ||
                   (local == "Device" && (ns == null || ns.NamespaceName == "http://www.onvif.org/ver10/device/wsdl"));
        }

        private void Announce(string action, string body)
        {
            string header = $"<a:MessageID>uuid:{Guid.NewGuid()}</a:MessageID><a:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>" +
                            $"<a:Action>{Discovery}/{action}</a:Action>{AppSequence()}";
            byte[] message = Envelope(header, body);
            try
            {
                lock (m_lock)
                {
                    m_socket?.Send(message, message.Length, new IPEndPoint(Group, Port));
                }
                Log?.Invoke($"ws-discovery: {action} sent for {m_endpoint}");
            }
            catch (SocketException ex)
            {
                Log?.Invoke($"ws-discovery: {action} not sent: {ex.Message}");
            }
        }

        private string Device()
        {
            return $"<a:EndpointReference><a:Address>{m_endpoint}</a:Address></a:EndpointReference>" +
                   "<d:Types>dn:NetworkVideoTransmitter tds:Device</d:Types>" +
                   $"<d:Scopes>{SecurityElement.Escape(m_scopes)}</d:Scopes>" +
                   $"<d:XAddrs>{SecurityElement.Escape(m_xAddrs)}</d:XAddrs>" +
                   "<d:MetadataVersion>1</d:MetadataVersion>";
        }

        private string AppSequence()
        {
            long number = Interlocked.Increment(ref m_messageNumber);
            return string.Format(CultureInfo.InvariantCulture, "<d:AppSequence InstanceId=\"{0}\" MessageNumber=\"{1}\"/>", m_instanceId, number);
        }

        private static byte[] Envelope(string header, string body)
        {
            return Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                $"<s:Envelope xmlns:s=\"{Soap}\" xmlns:a=\"{Addressing}\" xmlns:d=\"{Discovery}\" xmlns:dn=\"{OnvifNetwork}\" xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\">" +
                $"<s:Header>{header}</s:Header><s:Body>{body}</s:Body></s:Envelope>");
        }
    }
}
