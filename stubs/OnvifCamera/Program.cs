// Stands in for an ONVIF camera: the command line. Runs the camera on http://localhost:<port>/onvif/device_service
// and takes commands on stdin to change what the camera senses (motion alarm, digital input, analytics rule,
// processor usage). Without a terminal stdin is at its end at once; the camera keeps running until Ctrl+C or SIGTERM.
using System.Globalization;

namespace OnvifCameraStandIn
{
    /// <summary>
    /// Parses option pairs, then runs the camera server and, when `--discovery` is given, a
    /// WS-Discovery responder on that address, while a background task reads stdin commands until
    /// the host shuts down. An odd number of arguments, an unknown option or a value that does not
    /// parse prints the usage and returns 2. Each stdin line is trimmed, lowercased and split on
    /// spaces, and its last word sets on/off ("on", "true" or "1"). A line that fits no command,
    /// including `cpu` with a number that does not parse, prints the help. The relay token is taken
    /// again from the trimmed line, so it keeps its case.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: OnvifCamera [--port 8080] [--user admin] [--password admin] [--clock-offset seconds] [--discovery address]";
        private const string Help = "commands: motion on|off, input on|off, rule on|off, cpu <percent>, relay <token> on|off, state, help";

        public static async Task<int> Main(string[] args)
        {
            int port = 8080;
            string user = "admin";
            string password = "admin";
            double clockOffset = 0;
            string? discovery = null;
            bool ok = args.Length % 2 == 0;
            for (int i = 0; ok && i < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out port); break;
                    case "--user": user = value; break;
                    case "--password": password = value; break;
                    case "--clock-offset": ok = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out clockOffset); break;
                    case "--discovery": ok = System.Net.IPAddress.TryParse(value, out _); discovery = value; break;
                    default: ok = false; break;
                }
            }
            if (!ok)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using var camera = new OnvifCameraServer(user, password, TimeSpan.FromSeconds(clockOffset));
            camera.Log += line => Console.WriteLine(line);
            camera.State.Changed += n => Console.WriteLine($"event {n.Topic} {n.Data.Key}={n.Data.Value}");
            camera.Start(port, discovery);
            // answers WS-Discovery probes on the --discovery address (run in a network namespace), says Hello now and Bye at the end
            using var responder = discovery == null ? null : new WsDiscoveryResponder($"http://{discovery}:{camera.Port}/onvif/device_service",
                "onvif://www.onvif.org/type/video_encoder onvif://www.onvif.org/type/ptz onvif://www.onvif.org/name/" + camera.State.Hostname +
                " onvif://www.onvif.org/hardware/" + camera.State.Model);
            if (responder != null)
            {
                responder.Log += line => Console.WriteLine(line);
                responder.Start(System.Net.IPAddress.Parse(discovery!));
            }
            Console.WriteLine($"ONVIF stand-in camera on {camera.DeviceServiceUrl} (user \"{user}\")");
            Console.WriteLine(Help);

            _ = Task.Run(() => ReadCommands(camera.State));
            await camera.WaitForShutdownAsync();
            return 0;
        }

        private static void ReadCommands(CameraState state)
        {
            string? line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool on = words.Length > 1 && (words[^1] == "on" || words[^1] == "true" || words[^1] == "1");
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "motion" when words.Length == 2:
                        state.SetMotion(on);
                        break;
                    case "input" when words.Length == 2:
                        state.SetDigitalInput(on);
                        break;
                    case "rule" when words.Length == 2:
                        state.SetRule(on);
                        break;
                    case "cpu" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float cpu):
                        state.SetProcessorUsage(cpu);
                        break;
                    case "relay" when words.Length == 3:
                        string token = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)[1];
                        if (!state.SetRelay(token, on))
                        {
                            Console.WriteLine($"no relay {token}; relays: {string.Join(", ", state.RelayTokens)}");
                        }
                        break;
                    case "state":
                        Console.WriteLine($"position {state.Position}, motion {state.Motion}, input {state.DigitalInput}, relays " +
                            string.Join(", ", state.RelayTokens.Select(t => t + "=" + (state.GetRelay(t) == true ? "active" : "inactive"))) +
                            $", wiper {state.GetAuxiliary("Wiper") ?? "-"}, IR lamp {state.GetAuxiliary("IRLamp") ?? "-"}");
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }
            }
        }
    }
}
