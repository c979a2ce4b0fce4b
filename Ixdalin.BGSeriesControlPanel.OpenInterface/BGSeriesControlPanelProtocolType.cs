/*
 * Message families the panel protocol carries: command and response, asynchronous status, multiple
 * commands, history and event log.
 */
namespace Ixdalin.BGSeriesControlPanel.OpenInterface  
{
    internal enum BGSeriesControlPanelProtocolType
    {
        CommandAndResponseType = 1,
        AsyncPanelStatusMessagesType = 2,
        MultipleCommandType = 3,
        HistoryRecordMessageType = 4,
        EventLogMessageType = 5
    }
}
