/*
 * Starts one controller server for each client kind on the fixed ports, one with keepalives turned
 * off and one with its defaults, connects a client to each and waits. The client on the silent
 * server must raise ConnectionBroken after about its timeout and then answer NO_CONNECTION. The
 * other client's link must still answer after the same wait.
 */
using PaController;
using Brivavia = Ixdalin.Brivavia.OpenInterface;
using Praesensa = Ixdalin.PRAESENSA.OpenInterface;

namespace Program.Tests.PaController;

/// <summary>The clients' keepalive watch: a link on which the controller says nothing is dropped after the
/// clients' fixed timeout (12 s), one on which it sends keepalives stays up.</summary>
[Collection(PaPorts.Name)]
public sealed class KeepAliveTests
{
    [Fact]
    public void SilentLinkIsDroppedAndKeptAliveLinkStaysUp()
    {
        // A zero KeepAliveInterval turns the controller's keepalives off, so this link carries
        // nothing after login.
        using var silent = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Praesensa, KeepAliveInterval = TimeSpan.Zero });
        using var talking = new PaControllerServer(new ControllerOptions { Mode = ControllerMode.Brivavia, Tls = false });
        silent.Start(9403);
        talking.Start(9401);
        using var praesensa = new Praesensa.OpenInterfaceNetClient();
        using var brivavia = new Brivavia.OpenInterfaceNetClient();
        using var dropped = new ManualResetEventSlim();
        using var brivaviaDropped = new ManualResetEventSlim();
        praesensa.ConnectionBroken += (_, _) => dropped.Set();
        brivavia.ConnectionBroken += (_, _) => brivaviaDropped.Set();
        Assert.Equal(Praesensa.TOIErrorCode.OIERROR_OK, praesensa.Connect("localhost", "admin", "admin"));
        Assert.Equal(Brivavia.TOIErrorCode.OIERROR_OK, brivavia.Connect("localhost", "admin", "admin"));
        // The time is taken right after both logins, so the drop is measured from the last moment
        // the link was known to work.
        var connected = Environment.TickCount64;

        Assert.True(dropped.Wait(TimeSpan.FromSeconds(20)), "the client kept a silent link");
        // 11 to 20 s brackets the clients' 12 s timeout, with room for scheduling delay on either
        // side.
        Assert.InRange(Environment.TickCount64 - connected, 11_000, 20_000);
        Assert.Equal(Praesensa.TOIErrorCode.OIERROR_NO_CONNECTION, praesensa.GetConfigId(out _));

        // This is checked only after the silent link dropped, so the talking link has already gone
        // more than 11 s without being broken.
        Assert.False(brivaviaDropped.IsSet);
        Assert.Equal(Brivavia.TOIErrorCode.OIERROR_OK, brivavia.GetConfigId(out _));
        brivavia.Disconnect();
    }
}
