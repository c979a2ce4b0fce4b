/*
 * Writes a log4net configuration with a single file appender to a temporary folder, creates a
 * UdpLogger with it, and aims the logger at a local UDP socket. The test checks one warning twice:
 * as a JSON datagram with level, source and formatted message, and as a line in the log file once
 * log4net has been shut down.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities;

namespace Program.Tests.CalnoTorUtilities;

public class UdpLoggerTests
{
    [Fact]
    public void LogsThroughLog4netAndSendsJsonLinesOverUdp()
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        string logFile = Path.Combine(directory, "test.log");
        string configFile = Path.Combine(directory, "log4net.config");
        // The pattern "%level %message%newline" together with immediateFlush makes the file line
        // "WARN disk sda is full".
        File.WriteAllText(configFile, $"""
            <log4net>
              <appender name="file" type="log4net.Appender.FileAppender">
                <file value="{logFile}" />
                <immediateFlush value="true" />
                <layout type="log4net.Layout.PatternLayout"><conversionPattern value="%level %message%newline" /></layout>
              </appender>
              <root><level value="ALL" /><appender-ref ref="file" /></root>
            </log4net>
            """);
        using UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        // With this timeout, Receive throws after 5 s instead of hanging when nothing is sent.
        receiver.Client.ReceiveTimeout = 5000;

        using (UdpLogger logger = new UdpLogger("TestProcess", configFile, directory))
        {
            // The receiver was bound to port 0, so the port chosen by the operating system is read
            // back here.
            logger.SetHostAndPort("localhost", ((IPEndPoint)receiver.Client.LocalEndPoint!).Port);
            // The arguments fill the placeholders: "disk {0} is full" with "sda" becomes "disk sda
            // is full".
            logger.LogWarning("disk {0} is full", "sda");

            IPEndPoint? from = null;
            using JsonDocument line = JsonDocument.Parse(Encoding.ASCII.GetString(receiver.Receive(ref from)));
            Assert.Equal("Warning", line.RootElement.GetProperty("LoggingLevel").GetString());
            Assert.Equal("TestProcess", line.RootElement.GetProperty("Source").GetString());
            Assert.Equal("disk sda is full", line.RootElement.GetProperty("Message").GetString());
        }

        // Shutting the repository down closes the file appender before the file is read.
        log4net.LogManager.ShutdownRepository(typeof(UdpLogger).Assembly);
        // log4net writes the level name WARN, while the UDP JSON above carries "Warning".
        Assert.Contains("WARN disk sda is full", File.ReadAllText(logFile));
        Directory.Delete(directory, true);
    }
}
