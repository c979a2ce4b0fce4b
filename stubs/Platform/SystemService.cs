// Stands in for the CalnoTor platform's system service, /system/api/v1/: info (hostname, OS, architecture, MAC address)
// and typeplate (serial number, ...), read from this machine where it has the values.
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Platform;

public static class SystemService
{
    public static void Map(WebApplication app, PlatformOptions options)
    {
        app.MapGet("/system/api/v1/info", () => Results.Json(new
        {
            hostname = System.Net.Dns.GetHostName(),
            operatingSystem = RuntimeInformation.OSDescription,
            osVersion = Environment.OSVersion.Version.ToString(),
            architecture = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            macAddress = MacAddress(),
        }));

        app.MapGet("/system/api/v1/typeplate", () =>
        {
            string serial = FirstFileValue("/sys/class/dmi/id/product_serial", "/proc/device-tree/serial-number", "/etc/machine-id") ?? "0";
            string model = FirstFileValue("/sys/class/dmi/id/product_name", "/proc/device-tree/model") ?? "stand-in";
            return Results.Json(new
            {
                typePlateType = "product",
                storeBrandId = FirstFileValue("/sys/class/dmi/id/sys_vendor") ?? "stand-in",
                storeModelId = model,
                storeSerialId = serial,
                serialNumber = serial,
                materialIndex = "1",
                materialNumber = model,
                typeCode = model,
            });
        });
    }

    private static string MacAddress()
    {
        var nic = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
            .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
            .FirstOrDefault();
        var bytes = nic?.GetPhysicalAddress().GetAddressBytes() ?? new byte[6];
        return string.Join(":", bytes.Select(b => b.ToString("x2")));
    }

    private static string? FirstFileValue(params string[] paths)
    {
        foreach (var path in paths)
        {
            try
            {
                var value = File.ReadAllText(path).Trim('\0', ' ', '\n', '\r', '\t');
                if (value.Length > 0)
                {
                    return value;
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }
        return null;
    }
}
