/*
 * Exercises the MQTT client against the real broker: a user is created through MqttBrokerUsers,
 * one client subscribes under PrgTest while another publishes a value and registers a will, and
 * the connection check is run with the right password and a wrong one. The constructor first
 * copies the broker fixture's environment variables into this process, so the library code runs
 * with the same environment as the fixture.
 */
using Ixdalin.System2SystemAdapter.S2SAdapterLibrary;
using Ixdalin.System2SystemAdapter.S2SInterfaces;
using Program.Tests.MosquittoAdmin;

namespace Program.Tests.S2SCore;

/// <summary>
/// 021's MQTT client side against the real broker: the user is made through MosquittoAdmin by MqttBrokerUsers,
/// as every program makes its own.
/// </summary>
[Collection(MosquittoAdminCollection.Name)]
public class MqttCommunicationTests
{
    private readonly MosquittoAdminProgram m_admin;

    public MqttCommunicationTests(MosquittoAdminProgram admin)
    {
        m_admin = admin;
        foreach (var (name, value) in admin.Environment)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }

    [Fact]
    public void MadeUserConnectsPublishesReceivesAndLeavesItsWill()
    {
        TestLogger logger = new TestLogger();
        // The process id keeps the user name apart between separate test runs.
        string user = "prgtestcore" + Environment.ProcessId;
        // Removes any file of that name left in the data directory before AddUser runs for this
        // user.
        File.Delete(Path.Combine(S2SEnvironment.DataDirectory, user + "pwd.txt"));
        string password = MqttBrokerUsers.AddUser(logger, new MqttCommunication(logger), "localhost", 8883, true, user, "PrgTest", true, true, true);

        MqttCommunication listener = new MqttCommunication(logger);
        List<string> received = new List<string>();
        // The handler may run on another thread, so the list is locked both here and in the wait
        // below.
        listener.OnMqttMessageReceived += (s, e) => { lock (received) { received.Add(string.Join("/", e.TopicElements) + "=" + e.Payload); } };
        Assert.Equal(MqttCommunicationResult.ConnectOk, listener.Initialize("localhost", 8883, true, user, password, user + "-listener", new List<string> { "PrgTest" }, null!, null!));

        MqttCommunication talker = new MqttCommunication(logger);
        // The talker registers PrgTest/Clients/talker with payload offline as its will, and the
        // wait below expects that message to arrive after Shutdown.
        Assert.Equal(MqttCommunicationResult.ConnectOk, talker.Initialize("localhost", 8883, true, user, password, user + "-talker", null!, "PrgTest/Clients/talker", "offline"));
        Assert.True(talker.Publish("PrgTest/Value", "42", false));
        talker.Shutdown();

        // Topic elements are joined with slashes and paired with the payload, giving entries such
        // as PrgTest/Value=42; on a timeout the failure message lists what did arrive.
        Assert.True(SpinWait.SpinUntil(() => { lock (received) { return received.Contains("PrgTest/Value=42") && received.Contains("PrgTest/Clients/talker=offline"); } }, 5000),
            string.Join(", ", received));
        listener.Shutdown();

        Assert.Equal(MqttCommunicationResult.ConnectOk, new MqttCommunication(logger).CheckMosquittoConnection("localhost", 8883, true, user, password));
        Assert.Equal(MqttCommunicationResult.AuthorizationFailure, new MqttCommunication(logger).CheckMosquittoConnection("localhost", 8883, true, user, "wrong password"));
    }
}
