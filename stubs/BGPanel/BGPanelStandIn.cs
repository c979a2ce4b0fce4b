// Stands in for a B-series intrusion panel: keeps the panel's state (type, firmware, passcode, date and time,
// areas, points, doors and outputs with their texts) and serves each TLS connection on localhost with
// 001's own BGSeriesControlPanelOpenInterfaceServer, one BGPanelSession per connection.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace BGPanel;

public sealed class BGPanelStandIn : IDisposable
{
    public const int DefaultPort = 7700;
    public const string DefaultPasscode = "123456";

    public sealed class Area
    {
        public string Text = "";
        public AreaStatus Status = AreaStatus.Disarmed;
        public bool BellsOn;
    }

    public sealed class Point
    {
        public string Text = "";
        public ushort Area;
        public PointStatus Status = PointStatus.Normal;
    }

    public sealed class Door
    {
        public string Text = "";
        public byte Status; // DoorStatusBitmasks; 0 is locked
    }

    public sealed class Output
    {
        public string Text = "";
        public OutputStatus Status = OutputStatus.Inactive;
    }

    private sealed class Connection
    {
        public TcpClient Client = null!;
        public BGSeriesControlPanelOpenInterfaceServer Server = null!;
        public BGPanelSession Session = null!;
    }

    private readonly object m_lock = new object();
    private readonly SortedDictionary<ushort, Area> m_areas = new SortedDictionary<ushort, Area>();
    private readonly SortedDictionary<ushort, Point> m_points = new SortedDictionary<ushort, Point>();
    private readonly SortedDictionary<byte, Door> m_doors = new SortedDictionary<byte, Door>();
    private readonly SortedDictionary<ushort, Output> m_outputs = new SortedDictionary<ushort, Output>();
    private readonly List<Connection> m_connections = new List<Connection>();
    private DateTime m_panelTime = DateTime.Now;
    private DateTime m_panelTimeSetAt = DateTime.Now;
    /// <summary>
    /// In this stub the configuration checksum is not computed from the configuration, unlike a
    /// panel, which derives it from its configuration; here it starts at a fixed value and each
    /// accepted text change adds one to it (SetText, SetDoorText), so it only shows that something
    /// changed.
    /// </summary>
    private uint m_configurationCrc = 0x1A2B0001;
    private TcpListener? m_listener;
    private X509Certificate2? m_certificate;

    public PanelId PanelType { get; } = PanelId.B9512G; // the only type Mode2WhatAreYouResponse reports from the panel side
    public byte FirmwareVersion { get; } = 3;
    public ushort FirmwareRevision { get; } = 10;
    public string Passcode { get; }
    public int Port { get; private set; }
    public uint ConfigurationCrc { get { lock (m_lock) { return m_configurationCrc; } } }
    public int ConnectionCount { get { lock (m_lock) { return m_connections.Count; } } }

    public event EventHandler<PointStateChangedEventArgs>? PointStateChanged;
    public event EventHandler<AreaStateChangedEventArgs>? AreaStateChanged;
    public event EventHandler<DoorStateChangedEventArgs>? DoorStateChanged;
    public event EventHandler<OutputStateChangedEventArgs>? OutputStateChanged;
    public event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;
    public event Action<string>? Log;

    public BGPanelStandIn(string passcode = DefaultPasscode)
    {
        Passcode = passcode;
        m_areas[1] = new Area { Text = "Office" };
        m_areas[2] = new Area { Text = "Warehouse" };
        string[] pointTexts = { "Front Door Contact", "Hall PIR", "Office Window", "Office PIR", "Dock Door", "Warehouse PIR" };
        for (int i = 0; i < pointTexts.Length; i++)
        {
            m_points[(ushort)(i + 1)] = new Point { Text = pointTexts[i], Area = (ushort)(i < 4 ? 1 : 2) };
        }
        m_doors[1] = new Door { Text = "Main Entrance" };
        m_doors[2] = new Door { Text = "Dock Entrance" };
        m_outputs[1] = new Output { Text = "Siren" };
        m_outputs[2] = new Output { Text = "Strobe" };
        m_outputs[3] = new Output { Text = "Gate Relay" };
    }

    #region listener
    /// <summary>Listens on localhost:port (0 picks a free port) with a certificate made here.</summary>
    public void Start(int port = DefaultPort)
    {
        m_certificate = CreateCertificate();
        m_listener = new TcpListener(IPAddress.Loopback, port);
        m_listener.Start();
        Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
        _ = AcceptLoop(m_listener);
    }

    public void Stop()
    {
        m_listener?.Stop();
        m_listener = null;
        DropConnections();
    }

    public void Dispose() => Stop();

    /// <summary>Drops every open connection, as a panel that restarts would.</summary>
    public void DropConnections()
    {
        List<Connection> connections;
        lock (m_lock)
        {
            connections = new List<Connection>(m_connections);
        }
        foreach (var c in connections)
        {
            try { c.Client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        }
    }

    private static X509Certificate2 CreateCertificate()
    {
        using RSA rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("localhost");
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
        using X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    private async Task AcceptLoop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return; // stopped
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        var connection = new Connection { Client = client, Server = new BGSeriesControlPanelOpenInterfaceServer(), Session = new BGPanelSession(this) };
        connection.Server.OnConnectionLost += (s, e) => Task.Run(() => Close(connection));
        lock (m_lock)
        {
            m_connections.Add(connection);
        }
        Log?.Invoke($"connection from {client.Client.RemoteEndPoint}");
        if (!connection.Server.Initialize(connection.Session, client, m_certificate!))
        {
            Log?.Invoke("TLS handshake failed");
            Close(connection);
        }
    }

    private void Close(Connection connection)
    {
        lock (m_lock)
        {
            if (!m_connections.Remove(connection))
            {
                return;
            }
        }
        connection.Session.Close();
        connection.Server.Shutdown();
        connection.Client.Dispose();
        Log?.Invoke("connection closed");
    }
    #endregion

    #region state read by the sessions
    public Dictionary<ushort, string> AreaTexts(ushort after, int max) { lock (m_lock) { return Page(m_areas, a => a.Text, after, max); } }
    public Dictionary<ushort, string> PointTexts(ushort after, int max) { lock (m_lock) { return Page(m_points, p => p.Text, after, max); } }
    public Dictionary<ushort, string> OutputTexts(ushort after, int max) { lock (m_lock) { return Page(m_outputs, o => o.Text, after, max); } }
    public List<ushort> OutputNumbers() { lock (m_lock) { return new List<ushort>(m_outputs.Keys); } }
    public List<byte> DoorNumbers() { lock (m_lock) { return new List<byte>(m_doors.Keys); } }
    public string? AreaText(ushort nr) { lock (m_lock) { return m_areas.TryGetValue(nr, out var a) ? a.Text : null; } }
    public string? PointText(ushort nr) { lock (m_lock) { return m_points.TryGetValue(nr, out var p) ? p.Text : null; } }
    public string? DoorText(byte nr) { lock (m_lock) { return m_doors.TryGetValue(nr, out var d) ? d.Text : null; } }
    public string? OutputText(ushort nr) { lock (m_lock) { return m_outputs.TryGetValue(nr, out var o) ? o.Text : null; } }
    public AreaStatus? AreaStatusOf(ushort nr) { lock (m_lock) { return m_areas.TryGetValue(nr, out var a) ? a.Status : null; } }
    public PointStatus? PointStatusOf(ushort nr) { lock (m_lock) { return m_points.TryGetValue(nr, out var p) ? p.Status : null; } }
    public byte? DoorStatusOf(byte nr) { lock (m_lock) { return m_doors.TryGetValue(nr, out var d) ? d.Status : null; } }
    public OutputStatus? OutputStatusOf(ushort nr) { lock (m_lock) { return m_outputs.TryGetValue(nr, out var o) ? o.Status : null; } }
    public bool? BellsOn(ushort nr) { lock (m_lock) { return m_areas.TryGetValue(nr, out var a) ? a.BellsOn : null; } }

    /// <summary>Points of an area, null for an area that is not configured.</summary>
    public List<ushort>? PointsInArea(ushort area)
    {
        lock (m_lock)
        {
            if (!m_areas.ContainsKey(area))
            {
                return null;
            }
            var list = new List<ushort>();
            foreach (var p in m_points)
            {
                if (p.Value.Area == area)
                {
                    list.Add(p.Key);
                }
            }
            return list;
        }
    }

    public DateTime PanelTime
    {
        get { lock (m_lock) { return m_panelTime + (DateTime.Now - m_panelTimeSetAt); } }
    }

    private static Dictionary<ushort, string> Page<T>(SortedDictionary<ushort, T> items, Func<T, string> text, ushort after, int max)
    {
        var page = new Dictionary<ushort, string>();
        foreach (var item in items)
        {
            if (item.Key > after && page.Count < max)
            {
                page[item.Key] = text(item.Value);
            }
        }
        return page;
    }
    #endregion

    #region commands (from a session or a tester)
    /// <summary>Arms or disarms areas; null when done, else the reason it is refused.</summary>
    public NakErrorType? ArmAreas(ArmingType arming, IReadOnlyCollection<ushort> areas)
    {
        AreaStatus target;
        bool force = false;
        switch (arming)
        {
            case ArmingType.Disarm: target = AreaStatus.Disarmed; break;
            case ArmingType.MasterInstantArm: target = AreaStatus.AllOnInstantArmed; break;
            case ArmingType.MasterDelayArm: target = AreaStatus.AllOn; break;
            case ArmingType.PerimeterInstantArm: target = AreaStatus.PartOnInstant; break;
            case ArmingType.PerimeterDelayArm: target = AreaStatus.PartOnDelay; break;
            case ArmingType.ForceMasterInstantArm: target = AreaStatus.AllOnInstantArmed; force = true; break;
            case ArmingType.ForceMasterDelayArm: target = AreaStatus.AllOn; force = true; break;
            case ArmingType.ForcePerimeterInstantArm: target = AreaStatus.PartOnInstant; force = true; break;
            case ArmingType.ForcePerimeterDelayArm: target = AreaStatus.PartOnDelay; force = true; break;
            case ArmingType.Stay1Arm: target = AreaStatus.Stay1On; break;
            case ArmingType.Stay2Arm: target = AreaStatus.Stay2On; break;
            case ArmingType.AwayArm: target = AreaStatus.AwayOn; break;
            case ArmingType.ForceStay1Arm: target = AreaStatus.Stay1On; force = true; break;
            case ArmingType.ForceStay2Arm: target = AreaStatus.Stay2On; force = true; break;
            case ArmingType.ForceAwayArm: target = AreaStatus.AwayOn; force = true; break;
            default: return NakErrorType.DataOutOfRange;
        }

        var changed = new List<AreaStateChangedEventArgs>();
        lock (m_lock)
        {
            if (areas.Count == 0)
            {
                return NakErrorType.DataOutOfRange;
            }
            foreach (ushort nr in areas)
            {
                if (!m_areas.ContainsKey(nr))
                {
                    return NakErrorType.ExecutionFunctionInvalidArea;
                }
                // an area with a faulted point only arms when forced
                if (target != AreaStatus.Disarmed && !force && m_points.Values.Any(p => p.Area == nr && p.Status != PointStatus.Normal))
                {
                    return NakErrorType.CannotArmPanel;
                }
            }
            foreach (ushort nr in areas)
            {
                if (m_areas[nr].Status != target)
                {
                    m_areas[nr].Status = target;
                    changed.Add(new AreaStateChangedEventArgs(nr, target));
                }
            }
        }
        changed.ForEach(e => Raise(AreaStateChanged, e));
        return null;
    }

    public bool SetAreaState(ushort nr, AreaStatus status)
    {
        lock (m_lock)
        {
            if (!m_areas.TryGetValue(nr, out var area))
            {
                return false;
            }
            area.Status = status;
        }
        Raise(AreaStateChanged, new AreaStateChangedEventArgs(nr, status));
        return true;
    }

    public bool SetPointState(ushort nr, PointStatus status)
    {
        lock (m_lock)
        {
            if (!m_points.TryGetValue(nr, out var point))
            {
                return false;
            }
            point.Status = status;
        }
        Raise(PointStateChanged, new PointStateChangedEventArgs(nr, status));
        return true;
    }

    public bool SetOutputState(ushort nr, OutputStatus status)
    {
        lock (m_lock)
        {
            if (!m_outputs.TryGetValue(nr, out var output))
            {
                return false;
            }
            output.Status = status;
        }
        Raise(OutputStateChanged, new OutputStateChangedEventArgs(nr, status));
        return true;
    }

    /// <summary>Sets the door status bits directly (a tester's change).</summary>
    public bool SetDoorStatus(byte nr, byte status)
    {
        lock (m_lock)
        {
            if (!m_doors.TryGetValue(nr, out var door))
            {
                return false;
            }
            door.Status = status;
        }
        Raise(DoorStateChanged, new DoorStateChangedEventArgs(nr, status));
        return true;
    }

    /// <summary>Runs a door command; false for an unknown door or action.</summary>
    public bool DoorCommand(byte nr, DoorState action)
    {
        const byte cycling = (byte)DoorStatusBitmasks.DoorIsCycling;
        const byte secured = (byte)DoorStatusBitmasks.DoorSecured;
        const byte unlocked = (byte)DoorStatusBitmasks.DoorUnlocked;
        byte status;
        lock (m_lock)
        {
            if (!m_doors.TryGetValue(nr, out var door))
            {
                return false;
            }
            status = door.Status;
            switch (action)
            {
                case DoorState.NoAction: return true;
                case DoorState.Cycle: status = (byte)((status | cycling) & ~secured); break;
                case DoorState.UnlockDoor: status = (byte)((status | unlocked) & ~secured); break;
                case DoorState.TerminateUnlockDoor: status = (byte)(status & ~unlocked); break;
                case DoorState.Secure: status = (byte)((status | secured) & ~(unlocked | cycling)); break;
                case DoorState.TerminateSecureMode: status = (byte)(status & ~secured); break;
                default: return false;
            }
        }
        SetDoorStatus(nr, status);
        if (action == DoorState.Cycle)
        {
            // a cycle unlocks the door for a moment only
            _ = Task.Delay(2000).ContinueWith(_ =>
            {
                byte? now = DoorStatusOf(nr);
                if (now.HasValue && (now.Value & cycling) != 0)
                {
                    SetDoorStatus(nr, (byte)(now.Value & ~cycling));
                }
            });
        }
        return true;
    }

    /// <summary>Silences the bells of the areas; false if one is not configured.</summary>
    public bool SilenceBells(IReadOnlyCollection<ushort> areas)
    {
        lock (m_lock)
        {
            if (areas.Count == 0 || areas.Any(a => !m_areas.ContainsKey(a)))
            {
                return false;
            }
            foreach (ushort nr in areas)
            {
                m_areas[nr].BellsOn = false;
            }
        }
        return true;
    }

    public bool SoundBells(ushort nr)
    {
        lock (m_lock)
        {
            if (!m_areas.TryGetValue(nr, out var area))
            {
                return false;
            }
            area.BellsOn = true;
        }
        return true;
    }

    /// <summary>Sets the panel clock (two-digit year); null when done, else the field that is out of range.</summary>
    public NakErrorType? SetPanelTime(byte month, byte day, byte year, byte hour, byte minute)
    {
        if (month < 1 || month > 12) return NakErrorType.BadMonth;
        if (year > 99 || day < 1 || day > DateTime.DaysInMonth(2000 + year, month)) return NakErrorType.BadDay;
        if (hour > 23) return NakErrorType.BadHour;
        if (minute > 59) return NakErrorType.BadMinute;
        lock (m_lock)
        {
            m_panelTime = new DateTime(2000 + year, month, day, hour, minute, 0);
            m_panelTimeSetAt = DateTime.Now;
        }
        return null;
    }

    public bool SetAreaText(ushort nr, string text) => SetText(m_areas, nr, text, a => a.Text = text);
    public bool SetPointText(ushort nr, string text) => SetText(m_points, nr, text, p => p.Text = text);
    public bool SetOutputText(ushort nr, string text) => SetText(m_outputs, nr, text, o => o.Text = text);

    public bool SetDoorText(byte nr, string text)
    {
        uint crc;
        lock (m_lock)
        {
            if (!m_doors.TryGetValue(nr, out var door) || !ValidText(text))
            {
                return false;
            }
            door.Text = text;
            crc = ++m_configurationCrc;
        }
        Raise(ConfigurationChanged, new ConfigurationChangedEventArgs(crc));
        return true;
    }

    private bool SetText<T>(SortedDictionary<ushort, T> items, ushort nr, string text, Action<T> set)
    {
        uint crc;
        lock (m_lock)
        {
            if (!items.TryGetValue(nr, out T? item) || !ValidText(text))
            {
                return false;
            }
            set(item);
            crc = ++m_configurationCrc;
        }
        Raise(ConfigurationChanged, new ConfigurationChangedEventArgs(crc));
        return true;
    }

    /// <summary>Texts are plain printable ASCII, 1 to 32 characters.</summary>
    public static bool ValidText(string text) => text.Length > 0 && text.Length <= 32 && text.All(c => c >= ' ' && c < 0x7F);

    private void Raise<T>(EventHandler<T>? handler, T e)
    {
        handler?.Invoke(this, e);
    }
    #endregion

    #region tester lines
    /// <summary>
    /// Runs one line typed by a tester: "point 3 open", "area 1 AllOn", "area 1 alarm", "door 1 unlock",
    /// "output 2 on", "drop", "status". Returns what to print.
    /// </summary>
    public string HandleLine(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return "";
        }
        string what = w[0].ToLowerInvariant();
        if (what == "status")
        {
            return Describe();
        }
        if (what == "drop")
        {
            DropConnections();
            return "connections dropped";
        }
        if (w.Length != 3 || !ushort.TryParse(w[1], out ushort nr))
        {
            return Usage;
        }
        string value = w[2].ToLowerInvariant();
        switch (what)
        {
            case "point":
                if (Enum.TryParse(value, true, out PointStatus ps) && Enum.IsDefined(ps))
                {
                    return SetPointState(nr, ps) ? $"point {nr} {ps}" : $"no point {nr}";
                }
                return "point states: " + string.Join(", ", Enum.GetNames<PointStatus>());
            case "area":
                if (value == "alarm")
                {
                    return SoundBells(nr) ? $"area {nr} bells ringing" : $"no area {nr}";
                }
                if (value == "arm" || value == "disarm")
                {
                    NakErrorType? err = ArmAreas(value == "arm" ? ArmingType.ForceMasterDelayArm : ArmingType.Disarm, new[] { nr });
                    return err == null ? $"area {nr} {AreaStatusOf(nr)}" : $"area {nr}: {err}";
                }
                if (Enum.TryParse(value, true, out AreaStatus ast) && Enum.IsDefined(ast))
                {
                    return SetAreaState(nr, ast) ? $"area {nr} {ast}" : $"no area {nr}";
                }
                return "area states: arm, disarm, alarm, " + string.Join(", ", Enum.GetNames<AreaStatus>());
            case "door":
                DoorState? action = value switch
                {
                    "unlock" => DoorState.UnlockDoor,
                    "lock" => DoorState.TerminateUnlockDoor,
                    "secure" => DoorState.Secure,
                    "unsecure" => DoorState.TerminateSecureMode,
                    "cycle" => DoorState.Cycle,
                    _ => null
                };
                if (action == null)
                {
                    return "door actions: unlock, lock, secure, unsecure, cycle";
                }
                return DoorCommand((byte)nr, action.Value) ? $"door {nr} status 0x{DoorStatusOf((byte)nr):X2}" : $"no door {nr}";
            case "output":
                if (value != "on" && value != "off")
                {
                    return "output states: on, off";
                }
                return SetOutputState(nr, value == "on" ? OutputStatus.Active : OutputStatus.Inactive) ? $"output {nr} {value}" : $"no output {nr}";
            default:
                return Usage;
        }
    }

    public const string Usage = "commands: point <n> <open|short|normal|missing>, area <n> <arm|disarm|alarm|AreaStatus>, door <n> <unlock|lock|secure|unsecure|cycle>, output <n> <on|off>, drop, status";

    public string Describe()
    {
        lock (m_lock)
        {
            var lines = new List<string> { $"{PanelType} firmware {FirmwareVersion}.{FirmwareRevision}, time {PanelTime:yyyy-MM-dd HH:mm}, crc 0x{m_configurationCrc:X8}, {m_connections.Count} connection(s)" };
            lines.AddRange(m_areas.Select(a => $"area {a.Key} \"{a.Value.Text}\" {a.Value.Status}{(a.Value.BellsOn ? " bells ringing" : "")}"));
            lines.AddRange(m_points.Select(p => $"point {p.Key} \"{p.Value.Text}\" area {p.Value.Area} {p.Value.Status}"));
            lines.AddRange(m_doors.Select(d => $"door {d.Key} \"{d.Value.Text}\" status 0x{d.Value.Status:X2}"));
            lines.AddRange(m_outputs.Select(o => $"output {o.Key} \"{o.Value.Text}\" {o.Value.Status}"));
            return string.Join(Environment.NewLine, lines);
        }
    }
    #endregion
}
