/*
 * Parses each line of the event stream as a JSON event and routes it by its numeric type. Types -2
 * to -4 set the parent proxy's connection id, application version and development flag. Type -5
 * raises the parent's BulkProgress event, and type -1 is ignored. Any other type goes to the
 * parent's HandleServerSentEvent.
 */
namespace Ixdalin.CalnoTor.Utilities.ApplicationProxies
{
    using System;
    using System.Text.Json;
    using Ixdalin.CalnoTor.Utilities.ServerSentEvents;

    public abstract partial class BaseApplicationProxy<TConfigResult>
    {
        private partial class EventClient
        {
            /// <summary>
            /// Handles one line of the event stream: the common events set the connection state of the proxy,
            /// the others are handed to the derived proxy.
            /// </summary>
            /// <param name="line">The line as read from the stream</param>
            private void DispatchEvent(string line)
            {
                // Only lines starting with the data prefix carry an event; every other line of the
                // stream is skipped.
                if (!line.StartsWith(EVENT_DATA_MESSAGE_TYPE, StringComparison.Ordinal))
                {
                    return;
                }

                ServerSentEvent? sse = null;
                try
                {
                    // The JSON is the rest of the line after the prefix. Only a JsonException is
                    // caught: it is logged when a logger is set and leaves sse null, so the line
                    // is dropped below.
                    sse = JsonSerializer.Deserialize<ServerSentEvent>(line.Substring(EVENT_DATA_MESSAGE_TYPE.Length));
                }
                catch (JsonException ex)
                {
                    m_parent.m_logger?.LogWarning("Unable to parse event from {0}: {1}", m_eventUrl, ex.Message);
                }

                // A JSON null literal also gives null. An event without a type cannot be routed;
                // both are skipped.
                if (sse == null || sse.type == null)
                {
                    return;
                }

                switch (sse.type.Value)
                {
                    case -1: // ping: keeps the connection alive
                        break;
                    case ConnectionIdEvent.Type:
                        // These three cases only store values on the parent and raise no event.
                        m_parent.m_connectionId = new ConnectionIdEvent(sse).ConnectionId;
                        break;
                    case AppVersionEvent.Type:
                        m_parent.m_applicationVersion = new AppVersionEvent(sse).ApplicationVersion;
                        break;
                    case DevelopmentStateEvent.Type:
                        m_parent.m_isDevelopment = new DevelopmentStateEvent(sse).IsDevelopment;
                        break;
                    case BulkProgressEvent.Type:
                        // The parent is the sender; without subscribers the progress is dropped.
                        m_parent.BulkProgress?.Invoke(m_parent, new BulkProgressEvent(sse).ProgressData);
                        break;
                    default:
                        m_parent.HandleServerSentEvent(sse);
                        break;
                }
            }
        }
    }
}
