// Stands in for a B-series intrusion panel: the console program. Listens on localhost (TLS, default port 7700)
// and lets a tester change points, areas, doors and outputs with lines typed on stdin.
//   dotnet run --project stubs/BGPanel -- [--port 7700] [--passcode 123456]
using BGPanel;

int port = BGPanelStandIn.DefaultPort;
string passcode = BGPanelStandIn.DefaultPasscode;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--passcode": passcode = args[i + 1]; break;
        default:
            Console.Error.WriteLine("usage: BGPanel [--port 7700] [--passcode 123456]");
            return 2;
    }
}

using var panel = new BGPanelStandIn(passcode);
panel.Log += line => Console.WriteLine(line);
panel.Start(port);
Console.WriteLine($"B-series panel stand-in on localhost:{panel.Port} (TLS), passcode {passcode}");
Console.WriteLine(panel.Describe());
Console.WriteLine(BGPanelStandIn.Usage);

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

_ = Task.Run(() =>
{
    // without a terminal stdin is at its end at once: then the panel just keeps running
    string? line;
    while ((line = Console.ReadLine()) != null)
    {
        string answer = panel.HandleLine(line);
        if (answer.Length > 0)
        {
            Console.WriteLine(answer);
        }
    }
});

stop.Wait();
return 0;
