// Stands in for the CalnoTor platform services that the programs call: the auth service on its Unix socket
// ($SNAP_DATA/auth-service/auth-service.sock) and, behind nginx (https://localhost/...), the platform's REST paths
// (system info and typeplate, the certificate manager). Each group of calls lives in its own file and maps its own routes here.
using Platform;

var options = PlatformOptions.Parse(args);

var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://localhost:{options.Port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

using var authService = new AuthService(options.AuthSocketPath);
authService.Start();

SystemService.Map(app, options);
CertificateManager.Map(app, options, authService);

Console.WriteLine($"Platform stand-in: http://localhost:{options.Port}, auth socket {options.AuthSocketPath}");
app.Run();
