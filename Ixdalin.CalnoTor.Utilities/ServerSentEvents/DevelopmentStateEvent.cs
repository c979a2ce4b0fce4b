/*
 * Carries a single development flag as a server-sent event, built either for sending or from a
 * generic event.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

internal partial class DevelopmentStateEvent: ServerSentEvent
{
    public DevelopmentStateEvent(bool isDevelopment): base(Type, isDevelopment) {}

	/// <summary>
	/// GetBoolean needs a JSON true or false value. An event type other than Type raises
	/// ArgumentException.
	/// </summary>
	public DevelopmentStateEvent(ServerSentEvent sse): base(sse?.type, ((JsonElement)sse.data).GetBoolean())
	{
		if (sse == null || sse.type != Type)
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
		}
	}

	//this property is for code readability purpose only
	[JsonIgnore]
	public bool IsDevelopment
	{
		get { return (bool)data; }
	}
}
