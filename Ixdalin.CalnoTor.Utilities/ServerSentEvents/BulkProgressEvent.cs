/*
 * Carries a ProgressData payload as a server-sent event. It is either wrapped directly for sending
 * or rebuilt from a generic event by deserializing that event's JSON data.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

public partial class BulkProgressEvent : ServerSentEvent
{
    public BulkProgressEvent(ProgressData progressData) : base(Type, progressData)
    {
    }

    /// <summary>
    /// The raw JSON text is deserialized case-insensitively, so "total" and "Total" bind to the
    /// same property. A mismatched event type raises ArgumentException.
    /// </summary>
    public BulkProgressEvent(ServerSentEvent sse) : base(sse?.type, JsonSerializer.Deserialize<ProgressData>(((JsonElement)sse.data).GetRawText(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }))
    {
        if (sse == null || sse.type != Type)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
        }
    }

    [JsonIgnore]
    public ProgressData ProgressData
    {
        get { return (ProgressData)data; }
    }
}
