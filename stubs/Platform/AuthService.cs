// Stands in for the CalnoTor platform's auth service: HTTP over the Unix socket $SNAP_DATA/auth-service/auth-service.sock.
// POST /services/auth/token with {name, validity, scopes} answers a signed JWT whose "scope" claim is the asked scopes
// as a JSON array and whose "exp" is validity hours from now. The caller sends its request in one write and reads
// one Receive, so the answer (header and body, with Content-Length) goes out in one write.
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Platform;

public sealed class AuthService : IDisposable
{
    private readonly string m_socketPath;
    private readonly byte[] m_signingKey = RandomNumberGenerator.GetBytes(32);
    private readonly Socket m_listener = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);

    public AuthService(string socketPath)
    {
        m_socketPath = socketPath;
    }

    public void Start()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(m_socketPath)!);
        File.Delete(m_socketPath);
        m_listener.Bind(new UnixDomainSocketEndPoint(m_socketPath));
        m_listener.Listen(32);
        _ = Task.Run(AcceptLoop);
    }

    public void Dispose()
    {
        m_listener.Dispose();
        File.Delete(m_socketPath);
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            Socket client;
            try
            {
                client = await m_listener.AcceptAsync();
            }
            catch (Exception e) when (e is ObjectDisposedException or SocketException)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(Socket client)
    {
        using (client)
        {
            string response;
            try
            {
                var (method, path, body) = await ReadRequest(client);
                response = method == "POST" && path == "/services/auth/token"
                    ? Answer(200, "OK", IssueToken(body))
                    : Answer(404, "Not Found", "{}");
            }
            catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException or KeyNotFoundException or NullReferenceException)
            {
                response = Answer(400, "Bad Request", JsonSerializer.Serialize(new { error = e.Message }));
            }
            await client.SendAsync(Encoding.UTF8.GetBytes(response));
            client.Shutdown(SocketShutdown.Both);
        }
    }

    private static async Task<(string Method, string Path, string Body)> ReadRequest(Socket client)
    {
        var received = new List<byte>();
        var buffer = new byte[8192];
        int headerEnd = -1, contentLength = 0, separatorLength = 0;
        string head = string.Empty;
        while (true)
        {
            int n = await client.ReceiveAsync(buffer);
            if (n == 0)
            {
                break;
            }
            received.AddRange(buffer.AsSpan(0, n).ToArray());
            var text = Encoding.UTF8.GetString(received.ToArray());
            if (headerEnd < 0)
            {
                // the callers end header lines with "\n" only; accept "\r\n" too
                foreach (var separator in new[] { "\r\n\r\n", "\n\n" })
                {
                    int at = text.IndexOf(separator, StringComparison.Ordinal);
                    if (at >= 0 && (headerEnd < 0 || at < headerEnd))
                    {
                        headerEnd = at;
                        separatorLength = separator.Length;
                    }
                }
                if (headerEnd >= 0)
                {
                    head = text[..headerEnd];
                    foreach (var line in head.Split('\n').Skip(1))
                    {
                        var parts = line.Split(':', 2);
                        if (parts.Length == 2 && parts[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        {
                            contentLength = int.Parse(parts[1].Trim());
                        }
                    }
                }
            }
            if (headerEnd >= 0 && received.Count >= Encoding.UTF8.GetByteCount(text[..headerEnd]) + separatorLength + contentLength)
            {
                break;
            }
        }
        if (headerEnd < 0)
        {
            throw new InvalidOperationException("incomplete request");
        }
        var all = Encoding.UTF8.GetString(received.ToArray());
        var requestLine = head.Split('\n')[0].Trim().Split(' ');
        return (requestLine[0], requestLine.Length > 1 ? requestLine[1] : "/", all[(headerEnd + separatorLength)..]);
    }

    private string IssueToken(string body)
    {
        var request = JsonNode.Parse(body)!.AsObject();
        string name = request["name"]!.GetValue<string>();
        int validityHours = request["validity"]?.GetValue<int>() ?? 1;
        var scopes = request["scopes"]?.AsArray().Select(s => s!.GetValue<string>()).ToArray() ?? Array.Empty<string>();

        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        int lifetime = Math.Max(validityHours, 1) * 3600;
        var header = new JsonObject { ["alg"] = "HS256", ["typ"] = "JWT" };
        var payload = new JsonObject
        {
            ["sub"] = name,
            ["iss"] = "platform-stand-in",
            ["iat"] = now,
            ["nbf"] = now - 1,
            ["exp"] = now + lifetime,
            ["scope"] = new JsonArray(scopes.Select(s => (JsonNode)JsonValue.Create(s)!).ToArray()),
        };
        string unsigned = Base64Url(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        string signature = Base64Url(HMACSHA256.HashData(m_signingKey, Encoding.ASCII.GetBytes(unsigned)));
        return JsonSerializer.Serialize(new { access_token = unsigned + "." + signature, expires_in = lifetime, token_type = "Bearer" });
    }

    /// <summary>
    /// The scopes of a token that this service issued and that has not expired, from an HTTP Authorization header
    /// ("Bearer &lt;jwt&gt;"); null for a missing, foreign, tampered or expired token.
    /// </summary>
    public string[]? ValidScopes(string? authorizationHeader)
    {
        var parts = authorizationHeader?.Split(' ', 2);
        var jwt = parts is { Length: 2 } && parts[0] == "Bearer" ? parts[1].Split('.') : null;
        if (jwt is not { Length: 3 }
            || jwt[2] != Base64Url(HMACSHA256.HashData(m_signingKey, Encoding.ASCII.GetBytes(jwt[0] + "." + jwt[1]))))
        {
            return null;
        }
        var payload = JsonNode.Parse(Convert.FromBase64String(jwt[1].Replace('-', '+').Replace('_', '/').PadRight((jwt[1].Length + 3) / 4 * 4, '=')))!;
        return payload["exp"]!.GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            ? payload["scope"]!.AsArray().Select(s => s!.GetValue<string>()).ToArray()
            : null;
    }

    private static string Answer(int status, string reason, string json)
    {
        return $"HTTP/1.1 {status} {reason}\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(json)}\r\nConnection: close\r\n\r\n{json}";
    }

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
