/*
 * Runs one shared set of public address jobs against both PA controller drivers. Each test
 * connects its driver, and PublicAddressJobs sends call, virtual input, background music and fault
 * actions. Each action is checked in the controller's command log, in its state or as a trigger
 * value. The controller is then changed directly, and the test waits for those changes to arrive
 * as trigger values. Executed counts successful command lines in the log, and WaitFor polls a
 * condition for up to ten seconds. The Brivavia test adds a clock synchronisation on top.
 */
using System.Collections.Concurrent;
using PaController;

namespace Program.Tests.Drivers;

public sealed partial class DriverHandlerTests
{
    [Fact]
    public void Praesensa_ActionsReachTheController_AndItsChangesArriveAsEventValues()
    {
        m_program.Connect(DriverHandlerProgram.Praesensa, "pra" + m_program.Run, m_program.Property("HostOrIp", "localhost"), m_program.Property("UserName", "admin"),
            m_program.Wrapped("Password", "admin"), m_program.Property("Secure", "True"));
        // The same system name as in the Connect call above, so the topics built in
        // PublicAddressJobs match the connected system.
        PublicAddressJobs(DriverHandlerProgram.Praesensa, "pra" + m_program.Run, m_program.PraesensaController, m_program.PraesensaLog);
    }

    [Fact]
    public void Brivavia_ActionsReachTheController_AndItsChangesArriveAsEventValues()
    {
        string name = "bri" + m_program.Run;
        m_program.Connect(DriverHandlerProgram.Brivavia, name, m_program.Property("HostOrIp", "localhost"), m_program.Property("UserName", "admin"), m_program.Wrapped("Password", "admin"));
        PublicAddressJobs(DriverHandlerProgram.Brivavia, name, m_program.BrivaviaController, m_program.BrivaviaLog);

        // The offset before the change is used only in the failure message.
        var offset = m_program.BrivaviaController.State.Now - DateTime.Now;
        // Moving the controller clock far from the current time means only the SynchronizeDateTime
        // action can bring it back within one minute of the local clock.
        m_program.BrivaviaController.State.SetDateAndTime(2020, 1, 1, 0, 0, 0);
        m_program.Request($"S2S/Actions/Brivavia/{name}/SynchronizeDateTime/sync", m_program.Property("EnableAction", "True"));
        Executed(m_program.BrivaviaLog, "SetDateAndTime");
        Assert.True(Math.Abs((m_program.BrivaviaController.State.Now - DateTime.Now).TotalMinutes) < 1, "the controller's clock was not set: " + offset);
    }

    /// <summary>The jobs both PA drivers share, on the controller's own zones, messages, inputs and channels.</summary>
    private void PublicAddressJobs(string type, string name, PaControllerServer controller, ConcurrentQueue<string> log)
    {
        string actions = $"S2S/Actions/{type}/{name}";
        string triggers = $"S2S/Triggers/{type}/{name}";
        // Both descriptions must have arrived before any request is sent: the action description
        // has to name LiveSpeechCall, the trigger description BgmRoutingChanged.
        Assert.Contains("\"LiveSpeechCall\"", m_program.WaitForMessage(actions, p => p.Length > 0));
        Assert.Contains("\"BgmRoutingChanged\"", m_program.WaitForMessage(triggers, p => p.Length > 0));

        // a stoppable call with a message, and a live speech call, each started and stopped
        m_program.Request($"{actions}/Call/announce", m_program.Property("CallPriority", "100"), m_program.Property("Attenuation", "0"),
            m_program.Properties("Messages", "Alert"), m_program.Properties("Zones", "Entrance"), m_program.Property("ActionIsStoppable", "True"));
        Executed(log, "StartCreatedCall");
        m_program.WaitForValue($"{triggers}/ZoneBusy/Entrance", "True");
        m_program.Publish($"{actions}/Call/announce", string.Empty);
        // Stopping the call counts as done if either StopCall or AbortCall succeeded.
        Executed(log, "StopCall", "AbortCall");
        m_program.Request($"{actions}/LiveSpeechCall/speech", m_program.Property("CallPriority", "150"), m_program.Property("Attenuation", "0"),
            m_program.Property("AudioInput", "Call station 1"), m_program.Properties("Zones", "Office 1"));
        // The log keeps every line, so count 2 waits for a second successful StartCreatedCall;
        // count 1 would already be met by the first call.
        Executed(log, "StartCreatedCall", count: 2);
        m_program.WaitForValue($"{triggers}/ZonePriority/Office 1", "150");
        m_program.Publish($"{actions}/LiveSpeechCall/speech", string.Empty);
        Executed(log, "StopCall", "AbortCall", count: 2);

        // a virtual control input, set and stopped (released)
        m_program.Request($"{actions}/VirtualInputContact/doors", m_program.Property("ContactName", "Doors open"), m_program.Property("Action", "Activate"),
            m_program.Property("ActionIsStoppable", "True"));
        // The virtual input is checked on the controller by its contact name and then as a trigger
        // value.
        WaitFor(() => controller.State.IsActive("Doors open"), "the input was not activated");
        m_program.WaitForValue($"{triggers}/VirtualInputContactActivated/Doors open", "True");
        m_program.Publish($"{actions}/VirtualInputContact/doors", string.Empty);
        WaitFor(() => !controller.State.IsActive("Doors open"), "the input was not released");

        // background music: volume, steps, zones added to and taken from a channel
        m_program.Request($"{actions}/SetBgmVolume/quiet", m_program.Property("Volume", "-30"), m_program.Properties("Zones", "Canteen"));
        m_program.WaitForValue($"{triggers}/BgmVolumeChanged/Canteen", "-30");
        m_program.Request($"{actions}/IncrementBgmVolume/up", m_program.Properties("Zones", "Canteen"));
        // One increment takes the Canteen volume from -30 to -27, a step of 3. The decrement below
        // brings it back to -30.
        m_program.WaitForValue($"{triggers}/BgmVolumeChanged/Canteen", "-27");
        m_program.Request($"{actions}/DecrementBgmVolume/down", m_program.Properties("Zones", "Canteen"));
        m_program.WaitForValue($"{triggers}/BgmVolumeChanged/Canteen", "-30");
        m_program.Request($"{actions}/AddBgmZones/more", m_program.Property("BgmChannel", "Music 2"), m_program.Properties("Zones", "Car park"));
        // Routing is checked on the controller first; the trigger value then names the channel the
        // zone now belongs to.
        WaitFor(() => controller.State.Routing("Music 2").Contains("Car park"), "the zone was not added to the channel");
        m_program.WaitForValue($"{triggers}/BgmRoutingChanged/Car park", "Music 2");
        m_program.Request($"{actions}/RemoveBgmZones/less", m_program.Property("BgmChannel", "Music 2"), m_program.Properties("Zones", "Car park"));
        WaitFor(() => !controller.State.Routing("Music 2").Contains("Car park"), "the zone was not taken from the channel");

        // a fault reported and resolved by stopping the action
        m_program.Request($"{actions}/ReportFault/hot", m_program.Property("FaultText", "Amplifier hot " + type), m_program.Property("ActionIsStoppable", "True"));
        // The fault text is searched in the whole state description. It carries the driver type,
        // so the two PA tests report different texts.
        WaitFor(() => controller.State.ToString().Contains("Amplifier hot " + type, StringComparison.Ordinal), "the fault was not reported");
        m_program.WaitForValue($"{triggers}/AlarmState/Fault", "Active");
        m_program.Publish($"{actions}/ReportFault/hot", string.Empty);
        Executed(log, "ResolveFault");

        // changes made on the controller itself
        controller.RaiseEvacuation();
        m_program.WaitForValue($"{triggers}/AlarmState/Evac", "Active");
        var notes = new List<Note>();
        // The two state changes only collect notes; they are handed together to the state's
        // Publish delegate below.
        controller.State.SetVirtualControlInput("Shop closing", true, notes);
        controller.State.SetBgmVolume(-60, "Reception", notes);
        controller.State.Publish!(notes);
        m_program.WaitForValue($"{triggers}/VirtualInputContactActivated/Shop closing", "True");
        m_program.WaitForValue($"{triggers}/BgmVolumeChanged/Reception", "-60");
    }

    /// <summary>Waits until the controller has carried out the command (one of the names) successfully, count times in all.</summary>
    private static void Executed(ConcurrentQueue<string> log, string command, string? or = null, int count = 1)
    {
        // A line counts when it ends in " OIP_" plus the command or, when given, the alternative
        // name, followed by " -> Ok".
        bool Done(string line) => line.EndsWith($" OIP_{command} -> Ok", StringComparison.Ordinal) || (or != null && line.EndsWith($" OIP_{or} -> Ok", StringComparison.Ordinal));
        // On timeout the message lists the last 30 log lines.
        TestPrograms.WaitUntil(() => log.Count(Done) >= count, TimeSpan.FromSeconds(10),
            () => $"the controller did not carry out {command}:\n" + string.Join("\n", log.TakeLast(30)));
    }

    /// <summary>
    /// On failure the message is followed by the tail of the program's output.
    /// </summary>
    private void WaitFor(Func<bool> condition, string failure) =>
        TestPrograms.WaitUntil(condition, TimeSpan.FromSeconds(10), () => failure + "\n" + TestPrograms.Tail(m_program.Output));
}
