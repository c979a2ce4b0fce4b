/*
 * Starts a real LicenseServer process, lets S2SLicenses reach it, and checks that no feature is
 * licensed, that the count is still zero once the server process is killed, and that
 * OnLicensesChanged never fired through either state. Progress is detected by polling the
 * TestLogger's lines with SpinWait, with a 20-second limit for each step.
 */
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Program.Tests.LicenseServer;

namespace Program.Tests.S2SCore;

public class S2SLicensesTests
{
    [Fact]
    public void EveryFeatureIsUnlicensedThroughTheLicenseServerAndZeroWhenItGoesDown()
    {
        // SNAP_DATA in this process is set to the value the server process is started with.
        Environment.SetEnvironmentVariable("SNAP_DATA", LicenseServerProcess.Env("SNAP_DATA"));
        Assert.False(LicenseServerProcess.PortInUse(), "port 9483 is taken: is a LicenseServer already running?");
        TestLogger logger = new TestLogger();
        using LicenseServerProcess server = new LicenseServerProcess();
        Assert.True(server.WaitForWebApi(TimeSpan.FromSeconds(30)), server.Output);

        using S2SLicenses licenses = new S2SLicenses(logger);
        int changes = 0;
        licenses.OnLicensesChanged += (s, e) => Interlocked.Increment(ref changes);
        licenses.Initialize();
        Assert.True(SpinWait.SpinUntil(() => Logged(logger, "LicenseServer communication ok"), 20000), string.Join("\n", logger.Lines));
        Assert.False(licenses.IntelligentControlLicensed);
        Assert.All(new[] { S2SSettings.IntrusionSystemTypeName, S2SSettings.OnvifSystemTypeName, S2SSettings.PraesensaSystemTypeName,
            S2SSettings.BrivaviaSystemTypeName, S2SSettings.GenericMqttSystemTypeName }, type => Assert.Equal(0, licenses.GetNumberOfLicenses(type)));

        server.Process.Kill(entireProcessTree: true);
        Assert.True(SpinWait.SpinUntil(() => Logged(logger, "LicenseServer communication error"), 20000), string.Join("\n", logger.Lines));
        Assert.Equal(0, licenses.GetNumberOfLicenses(S2SSettings.GenericMqttSystemTypeName));
        // With zero licenses both before and after the outage, the counts never change and no
        // change event may be raised.
        Assert.Equal(0, changes);
        licenses.Shutdown();
    }

    /// <summary>
    /// Takes the same lock as TestLogger.Add, since log calls may arrive while this searches the
    /// list.
    /// </summary>
    private static bool Logged(TestLogger logger, string text)
    {
        lock (logger.Lines)
        {
            return logger.Lines.Any(line => line.Contains(text, StringComparison.Ordinal));
        }
    }
}
