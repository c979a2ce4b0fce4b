// Stands in for a PRAESENSA / Brivavia controller: how the stand-in is set up (command line or tests).
namespace PaController;

public enum ControllerMode { Praesensa, Brivavia }

public sealed class ControllerOptions
{
    public ControllerMode Mode { get; set; } = ControllerMode.Praesensa;

    /// <summary>TLS with a certificate made at start (PRAESENSA's secure port); Brivavia always talks plain TCP.</summary>
    public bool Tls { get; set; } = true;

    public string User { get; set; } = "admin";
    public string Password { get; set; } = "admin";

    /// <summary>How often the controller sends a keepalive; zero sends none (a silent link).</summary>
    public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(3);

    /// <summary>A client that sends nothing for this long is dropped.</summary>
    public TimeSpan SilenceTimeout { get; set; } = TimeSpan.FromSeconds(15);

    /// <summary>Where the controller tells what happens (the console in Main; nothing in tests).</summary>
    public Action<string>? Log { get; set; }

    public static int DefaultPort(ControllerMode mode, bool tls) => mode == ControllerMode.Praesensa && tls ? 9403 : 9401;
}
