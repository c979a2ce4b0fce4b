// Stands in for a B-series intrusion panel: the panel's side of one open-interface session. It is the
// IBGSeriesControlPanel that 001's BGSeriesControlPanelOpenInterfaceServer hands each parsed command to;
// it answers from the BGPanelStandIn's state, refuses everything but identification until the passcode
// is given, and passes on the state changes that the session has subscribed to.
using Ixdalin.BGSeriesControlPanel.OpenInterface;
using Ixdalin.BGSeriesControlPanel.OpenInterface.Commands;

namespace BGPanel;

public sealed class BGPanelSession : IBGSeriesControlPanel
{
    private const int TextsPerPage = 8;

    private readonly BGPanelStandIn m_panel;
    private volatile bool m_authorized;
    private volatile Mode2SetSubscriptions? m_subscriptions;

    public event EventHandler<ConfigurationChangedEventArgs>? ConfigurationChanged;
    public event EventHandler<PointStateChangedEventArgs>? PointStateChanged;
    public event EventHandler<OutputStateChangedEventArgs>? OutputStateChanged;
    public event EventHandler<DoorStateChangedEventArgs>? DoorStateChanged;
    public event EventHandler<AreaStateChangedEventArgs>? AreaStateChanged;

    public BGPanelSession(BGPanelStandIn panel)
    {
        m_panel = panel;
        m_panel.ConfigurationChanged += OnConfigurationChanged;
        m_panel.PointStateChanged += OnPointStateChanged;
        m_panel.OutputStateChanged += OnOutputStateChanged;
        m_panel.DoorStateChanged += OnDoorStateChanged;
        m_panel.AreaStateChanged += OnAreaStateChanged;
    }

    public void Close()
    {
        m_authorized = false;
        m_panel.ConfigurationChanged -= OnConfigurationChanged;
        m_panel.PointStateChanged -= OnPointStateChanged;
        m_panel.OutputStateChanged -= OnOutputStateChanged;
        m_panel.DoorStateChanged -= OnDoorStateChanged;
        m_panel.AreaStateChanged -= OnAreaStateChanged;
    }

    public BGSeriesControlPanelResponse HandleCommand(BGSeriesControlPanelCommand cmd)
    {
        if (cmd == null)
        {
            return new NakResponse(BGSeriesControlPanelCommand.BGSeriesControlPanelCommandType.Unknown, NakErrorType.InvalidCommand);
        }

        switch (cmd)
        {
            case Mode2WhatareYou:
                return new Mode2WhatAreYouResponse(5, 2, 0, 0);
            case Mode2Passcode passcode:
                m_authorized = passcode.Passcode == m_panel.Passcode;
                return new Mode2PasscodeResponse(m_authorized);
            case Mode2TerminateSession:
                m_authorized = false;
                m_subscriptions = null;
                return new Mode2TerminateSessionResponse();
        }

        if (!m_authorized)
        {
            return new NakResponse(cmd.CommandType, NakErrorType.NoAuthority);
        }

        switch (cmd)
        {
            case Mode2ReqPanelSystemStatus:
                ushort crc16 = (ushort)m_panel.ConfigurationCrc;
                return new Mode2ReqPanelSystemStatusResponse(m_panel.FirmwareVersion, m_panel.FirmwareRevision, m_panel.PanelType, 0, 0, crc16, crc16, 0);
            case Mode2ReqOverallConfigChecksum:
                return new Mode2ReqOverallConfigChecksumResponse(m_panel.ConfigurationCrc);
            case Mode2SetSubscriptions subscriptions:
                m_subscriptions = subscriptions;
                return new Mode2SetSubscriptionsResponse();

            // configuration
            case Mode2ReqAreaTextv2 areaTexts:
                return new Mode2ReqAreaTextv2Response(m_panel.AreaTexts(areaTexts.AreaNumber, TextsPerPage));
            case Mode2ReqAreaText areaText:
                return Text(cmd, m_panel.AreaText(areaText.AreaNumber), t => new Mode2ReqAreaTextResponse(t));
            case Mode2ReqPointTextv2 pointTexts:
                return new Mode2ReqPointTextv2Response(m_panel.PointTexts(pointTexts.Point, TextsPerPage));
            case Mode2ReqPointText pointText:
                return Text(cmd, m_panel.PointText(pointText.Point), t => new Mode2ReqPointTextResponse(t));
            case Mode2ReqOutputText outputText:
                if (outputText.Option == 1)
                {
                    return new Mode2ReqOutputTextv2Response(m_panel.OutputTexts(outputText.Output, TextsPerPage));
                }
                return Text(cmd, m_panel.OutputText(outputText.Output), t => new Mode2ReqOutputTextResponse(t));
            case Mode2ReqDoorText doorText:
                return Text(cmd, m_panel.DoorText(doorText.DoorNumber), t => new Mode2ReqDoorTextResponse(t));
            case Mode2ReqPointsInArea pointsInArea:
                List<ushort>? points = m_panel.PointsInArea(pointsInArea.Area);
                if (points == null || points.Count == 0)
                {
                    return new NakResponse(cmd.CommandType, NakErrorType.DataOutOfRange);
                }
                return new Mode2ReqPointsInAreaResponse(points);
            case Mode2ReqConfiguredDoors:
                return new Mode2ReqConfiguredDoorsResponse(m_panel.DoorNumbers());
            case Mode2ReqConfiguredOutputs:
                return new Mode2ReqConfiguredOutputsResponse(m_panel.OutputNumbers());

            // clock
            case Mode2ReqPanelDateTime:
                DateTime now = m_panel.PanelTime;
                return new Mode2ReqPanelDateTimeResponse((byte)now.Month, (byte)now.Day, (byte)(now.Year % 100), (byte)now.Hour, (byte)now.Minute);
            case Mode2SetPanelDateTime:
                // the command keeps its fields private: read them from its bytes (month, day, year, hour, minute)
                byte[] dt = cmd.Marshal;
                return Done(cmd, m_panel.SetPanelTime(dt[3], dt[4], dt[5], dt[6], dt[7]), () => new Mode2SetPanelDateTimeResponse());

            // actions
            case Mode2ArmPanelAreas arm:
                return Done(cmd, m_panel.ArmAreas(arm.ArmingRequest, arm.Areas), () => new Mode2ArmPanelAreasResponse());
            case Mode2SilenceBells:
                // the command keeps its areas private: read them from its bytes (two per area)
                byte[] sb = cmd.Marshal;
                var areas = new List<ushort>();
                for (int i = 3; i + 1 < sb.Length; i += 2)
                {
                    areas.Add((ushort)((sb[i] << 8) | sb[i + 1]));
                }
                return Done(cmd, m_panel.SilenceBells(areas) ? null : NakErrorType.ExecutionFunctionInvalidArea, () => new Mode2SilenceBellsResponse());
            case Mode2SetOutputState outputState:
                bool validState = outputState.OutputState == OutputStatus.Active || outputState.OutputState == OutputStatus.Inactive;
                return Done(cmd, validState && m_panel.SetOutputState(outputState.OutputNumber, outputState.OutputState) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetOutputStateResponse());
            case Mode2SetDoorState doorState:
                return Done(cmd, m_panel.DoorCommand(doorState.DoorNumber, doorState.DoorState) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetDoorStateResponse());

            // texts
            case Mode2SetAreaText setAreaText:
                return Done(cmd, m_panel.SetAreaText(setAreaText.AreaNumber, Clean(setAreaText.AreaText)) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetAreaTextResponse());
            case Mode2SetPointText setPointText:
                return Done(cmd, m_panel.SetPointText(setPointText.PointNumber, Clean(setPointText.PointText)) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetPointTextResponse());
            case Mode2SetOutputText setOutputText:
                return Done(cmd, m_panel.SetOutputText(setOutputText.OutputNumber, Clean(setOutputText.OutputText)) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetOutputTextResponse());
            case Mode2SetDoorText setDoorText:
                return Done(cmd, m_panel.SetDoorText(setDoorText.DoorNumber, Clean(setDoorText.DoorText)) ? null : NakErrorType.DataOutOfRange, () => new Mode2SetDoorTextResponse());

            default:
                return new NakResponse(cmd.CommandType, NakErrorType.UnsupportedCommand);
        }
    }

    /// <summary>The panel side reads a text up to the header's length, which runs past the terminating zero.</summary>
    private static string Clean(string? text)
    {
        text ??= string.Empty;
        int end = text.IndexOf('\0');
        return end < 0 ? text : text.Substring(0, end);
    }

    private static BGSeriesControlPanelResponse Text(BGSeriesControlPanelCommand cmd, string? text, Func<string, BGSeriesControlPanelResponse> answer)
    {
        return text == null ? new NakResponse(cmd.CommandType, NakErrorType.DataOutOfRange) : answer(text);
    }

    private static BGSeriesControlPanelResponse Done(BGSeriesControlPanelCommand cmd, NakErrorType? error, Func<BGSeriesControlPanelResponse> ack)
    {
        return error == null ? ack() : new NakResponse(cmd.CommandType, error.Value);
    }

    #region state changes passed on to the subscribed client
    private void OnConfigurationChanged(object? sender, ConfigurationChangedEventArgs e)
    {
        if (Subscribed(s => s.ConfigChange)) Forward(ConfigurationChanged, e);
    }

    private void OnPointStateChanged(object? sender, PointStateChangedEventArgs e)
    {
        if (Subscribed(s => s.PointState)) Forward(PointStateChanged, e);
    }

    private void OnOutputStateChanged(object? sender, OutputStateChangedEventArgs e)
    {
        if (Subscribed(s => s.OutputState)) Forward(OutputStateChanged, e);
    }

    private void OnDoorStateChanged(object? sender, DoorStateChangedEventArgs e)
    {
        if (Subscribed(s => s.DoorState)) Forward(DoorStateChanged, e);
    }

    private void OnAreaStateChanged(object? sender, AreaStateChangedEventArgs e)
    {
        if (Subscribed(s => s.AreaOnOff)) Forward(AreaStateChanged, e);
    }

    private bool Subscribed(Func<Mode2SetSubscriptions, SubscriptionStateType> item)
    {
        Mode2SetSubscriptions? subscriptions = m_subscriptions;
        return m_authorized && subscriptions != null && item(subscriptions) == SubscriptionStateType.Subscribe;
    }

    /// <summary>A connection that is going away must not stop the change reaching the others.</summary>
    private void Forward<T>(EventHandler<T>? handler, T e)
    {
        if (handler == null)
        {
            return;
        }
        foreach (EventHandler<T> h in handler.GetInvocationList())
        {
            try
            {
                h(this, e);
            }
            catch (Exception)
            {
                // the connection is lost; the server reports that itself
            }
        }
    }
    #endregion
}
