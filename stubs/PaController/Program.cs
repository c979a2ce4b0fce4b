// Stands in for a PRAESENSA / Brivavia public address controller on its open interface.
// Usage: PaController [--mode praesensa|brivavia] [--port N] [--plain] [--user NAME] [--password PASSWORD]
//                     [--phase-ms N] [--keepalive-seconds N]
// Lines on stdin let a tester act as the controller's own devices: "evac" raises the evacuation alarm,
// "fault TEXT" raises a fault (a zone's name puts that zone in fault), "unit NAME" connects or disconnects a
// unit, "state" shows the state. Without a terminal (stdin at EOF) it keeps running until SIGINT/SIGTERM.
using System.Globalization;
using System.Runtime.InteropServices;

namespace PaController;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = new ControllerOptions { Log = line => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}") };
        int? port = null;
        int phaseMs = 500;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
                switch (args[i])
                {
                    case "--mode": options.Mode = Enum.Parse<ControllerMode>(Next(), true); break;
                    case "--port": port = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--plain": options.Tls = false; break;
                    case "--user": options.User = Next(); break;
                    case "--password": options.Password = Next(); break;
                    case "--phase-ms": phaseMs = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--keepalive-seconds": options.KeepAliveInterval = TimeSpan.FromSeconds(int.Parse(Next(), CultureInfo.InvariantCulture)); break;
                    default: throw new ArgumentException($"unknown argument {args[i]}");
                }
            }
        }
        catch (Exception e) when (e is ArgumentException or FormatException or OverflowException)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine("usage: PaController [--mode praesensa|brivavia] [--port N] [--plain] [--user NAME] [--password PASSWORD] [--phase-ms N] [--keepalive-seconds N]");
            return 2;
        }
        if (options.Mode == ControllerMode.Brivavia) options.Tls = false;

        using var server = new PaControllerServer(options);
        server.State.PhaseDuration = TimeSpan.FromMilliseconds(phaseMs);
        server.Start(port ?? ControllerOptions.DefaultPort(options.Mode, options.Tls));

        using var stopped = new ManualResetEventSlim();
        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.Set(); });
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); });
        var input = new Thread(() => ReadCommands(server, stopped)) { IsBackground = true, Name = "stdin" };
        input.Start();
        stopped.Wait();
        server.Stop();
        Console.WriteLine("stopped");
        return 0;
    }

    /// <summary>Tester lines on stdin; at EOF the controller simply goes on.</summary>
    private static void ReadCommands(PaControllerServer server, ManualResetEventSlim stopped)
    {
        string? line;
        while (!stopped.IsSet && (line = Console.In.ReadLine()) != null)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0].ToLowerInvariant())
            {
                case "evac":
                    server.RaiseEvacuation();
                    break;
                case "fault":
                    Console.WriteLine(argument.Length == 0 ? "fault needs a text" : $"fault {server.RaiseFault(argument)} raised");
                    break;
                case "unit":
                    Console.WriteLine(server.ToggleUnit(argument) ? $"unit {argument} toggled" : $"no unit named '{argument}'");
                    break;
                case "state":
                    break;
                default:
                    Console.WriteLine("commands: evac | fault TEXT | unit NAME | state");
                    continue;
            }
            Console.WriteLine(server.State);
        }
    }
}
