/*
 * Drives an ONVIF camera system and an MQTT device system through the DriverHandler program over
 * the broker. Each test connects a named system and sends requests on its S2S/Actions topics. It
 * then checks either the camera server's state or the values the program publishes under
 * S2S/Triggers. A stoppable action is stopped by publishing an empty payload on the action's own
 * topic.
 */
namespace Program.Tests.Drivers;

public sealed partial class DriverHandlerTests
{
    [Fact]
    public void OnvifCamera_ActionsReachTheCamera_AndAMotionAlarmArrivesAsEventValue()
    {
        string name = "cam" + m_program.Run;
        string actions = $"S2S/Actions/ONVIF Camera/{name}";
        var camera = m_program.CameraServer.State;
        m_program.Connect(DriverHandlerProgram.Camera, name, m_program.Property("ConnectionUrl", m_program.CameraServer.DeviceServiceUrl.ToString()),
            m_program.Property("UserName", "admin"), m_program.Wrapped("Password", "admin"));
        // The requests below wait for a non-empty action description, which must list
        // GotoPredefinedPosition.
        Assert.Contains("\"GotoPredefinedPosition\"", m_program.WaitForMessage(actions, p => p.Length > 0));

        m_program.Request($"{actions}/GotoPredefinedPosition/entrance", m_program.Property("Presetname", "Pos1: Entrance"));
        // The test expects the preset named "Pos1: Entrance" to be the first entry of the camera's
        // preset list.
        WaitFor(() => camera.Position == camera.Presets[0].Position, "the camera did not move to the preset");
        m_program.Request($"{actions}/GotoHomeposition/home", m_program.Property("EnableAction", "True"));
        WaitFor(() => camera.Position == camera.HomePosition, "the camera did not move home");
        string relay = camera.RelayTokens[0];
        m_program.Request($"{actions}/ActivateRelayOutput/relay", m_program.Property("RelayOutputName", relay), m_program.Property("ActionIsStoppable", "True"));
        WaitFor(() => camera.GetRelay(relay) == true, "the relay was not activated");
        // ActionIsStoppable was True, so the empty payload must bring the relay back to false.
        m_program.Publish($"{actions}/ActivateRelayOutput/relay", string.Empty);
        WaitFor(() => camera.GetRelay(relay) == false, "stopping the action did not release the relay");
        m_program.Request($"{actions}/AuxiliaryCommand/wiper", m_program.Property("AuxiliaryCommandName", "tt:Wiper|On"));
        WaitFor(() => camera.GetAuxiliary("Wiper") == "On", "the auxiliary command did not reach the camera");

        // Waiting for the initial False first makes the True below a change caused by SetMotion
        // rather than an earlier value.
        m_program.WaitForValue($"S2S/Triggers/ONVIF Camera/{name}/StaticBoolTrigger/MotionAlarm", "False");
        camera.SetMotion(true);
        m_program.WaitForValue($"S2S/Triggers/ONVIF Camera/{name}/StaticBoolTrigger/MotionAlarm", "True");
    }

    [Fact]
    public void MqttDevice_ValuesUnderItsRootTopicArriveAsTriggerValues_AndPublishMessagePublishes()
    {
        string name = "mqtt" + m_program.Run;
        string root = m_program.RootTopic + "/device";
        string triggers = $"S2S/Triggers/Mqtt Device/{name}";
        m_program.Connect(DriverHandlerProgram.MqttDevice, name, m_program.Property("RootTopic", root));

        m_program.Publish(root + "/door", "true");
        // The value kind in the trigger path follows the payload: "true" arrives as BooleanValue
        // "True", "21.5" as FloatValue and "running" as StringValue.
        m_program.WaitForValue($"{triggers}/BooleanValue/door", "True");
        m_program.Publish(root + "/temperature", "21.5");
        m_program.WaitForValue($"{triggers}/FloatValue/temperature", "21.5");
        m_program.Publish(root + "/state", "running");
        m_program.WaitForValue($"{triggers}/StringValue/state", "running");
        m_program.Publish(root + "/json", "{\"level\":42,\"alarm\":false,\"mode\":\"eco\"}");
        // A structured payload gives one value per field, named topic::path: level in the JSON
        // gives PayloadFloatValue/json::level "42", and humidity inside sensor in the XML gives
        // PayloadStringValue/xml::sensor.humidity "55".
        m_program.WaitForValue($"{triggers}/PayloadFloatValue/json::level", "42");
        m_program.WaitForValue($"{triggers}/PayloadBooleanValue/json::alarm", "False");
        m_program.Publish(root + "/xml", "<sensor><humidity>55</humidity></sensor>");
        m_program.WaitForValue($"{triggers}/PayloadStringValue/xml::sensor.humidity", "55");

        // Topic "out" is taken relative to the device's root topic, so the message is expected on
        // root + "/out".
        m_program.Request($"S2S/Actions/Mqtt Device/{name}/PublishMessage/say", m_program.Property("Topic", "out"), m_program.Property("Message", "hello"),
            m_program.Property("Retained", "False"));
        m_program.WaitForMessage(root + "/out", p => p == "hello");
    }
}
