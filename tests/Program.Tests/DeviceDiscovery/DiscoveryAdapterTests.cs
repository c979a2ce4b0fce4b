using Program.Tests.MosquittoAdmin;

namespace Program.Tests.DeviceDiscovery;

/// <summary>
/// The DiscoveryAdapter program's jobs, watched on the broker as its clients see them: presence, stale discoveries
/// cleared at start, an ONVIF camera and a PRAESENSA found in a network namespace and cleared when they go.
/// Needs scripts/runtime up and MosquittoAdmin (the collection's), which makes the program's broker user.
/// </summary>
[Collection(MosquittoAdminCollection.Name)]
public sealed class DiscoveryAdapterTests : IClassFixture<DiscoveryAdapterRun>
{
    private readonly DiscoveryAdapterRun m_run;

    public DiscoveryAdapterTests(MosquittoAdminProgram admin, DiscoveryAdapterRun run)
    {
        m_run = run;
        // xunit builds this class anew for every test, so Start runs before each test on the one
        // shared fixture.
        m_run.Start(admin);
    }

    [Fact]
    public void Start_MakesItsUser_PublishesPresence_AndClearsStaleDiscoveries()
    {
        // The failure message carries the program's output, because a missing presence usually
        // means the program never reached the broker.
        string presence = m_run.WaitForRetained(DiscoveryAdapterRun.ClientTopic, r => r.Contains("online"));
        Assert.True(presence.Contains("online"), "no presence; the program said:\n" + m_run.Output);
        Assert.True(File.Exists(m_run.PasswordFile));
        // A stale discovery counts as cleared once the retained payload on its topic is empty.
        Assert.Equal(string.Empty, m_run.WaitForRetained(m_run.StaleTopic, r => r.Length == 0));
    }

    [Fact]
    public void OnvifCamera_IsPublishedWithUrlAndHostname_AndClearedOnBye()
    {
        // The last element of the topic is the endpoint address without its "urn:uuid:" prefix,
        // e.g. "urn:uuid:ab12-..." gives "ab12-...". The slice assumes the address starts with
        // that prefix.
        string filter = "S2S/Discovered/ONVIF Camera/" + m_run.Camera!.EndpointAddress["urn:uuid:".Length..];
        string discovered = m_run.WaitForRetained(filter, r => r.Contains(m_run.CameraUrl));
        Assert.True(discovered.Contains(m_run.CameraUrl), "camera not published; the program said:\n" + m_run.Output);
        Assert.Contains(m_run.CameraHostname, discovered);

        // Once the camera stops, the discovery published for it must be emptied on the same topic.
        m_run.Camera.Stop();
        Assert.Equal(string.Empty, m_run.WaitForRetained(filter, r => r.Length == 0));
    }

    [Fact]
    public void Praesensa_IsPublishedWithItsAddress_AndClearedWhenItGoes()
    {
        string filter = "S2S/Discovered/PRAESENSA/" + DiscoveryAdapterRun.PraesensaName;
        string discovered = m_run.WaitForRetained(filter, r => r.Contains(m_run.DevicesAddress.ToString()));
        Assert.True(discovered.Contains(m_run.DevicesAddress.ToString()), "PRAESENSA not published; the program said:\n" + m_run.Output);

        m_run.Praesensa!.Unadvertise(m_run.PraesensaProfile!);
        Assert.Equal(string.Empty, m_run.WaitForRetained(filter, r => r.Length == 0));
    }
}
