/*
 * Wraps the entry assembly's version string as a server-sent event, built either for sending or
 * from a received generic event.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.CalnoTor.Utilities.ServerSentEvents;

internal partial class AppVersionEvent: ServerSentEvent
{
    public AppVersionEvent(): base(Type, Assembly.GetEntryAssembly().GetVersionString()) {}

	/// <summary>
	/// The data arrives as a JsonElement, so GetString reads it as a JSON string. An event type
	/// other than Type raises ArgumentException.
	/// </summary>
	public AppVersionEvent(ServerSentEvent sse): base(sse?.type, ((JsonElement)sse.data).GetString())
	{
		if (sse == null || sse.type != Type)
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The type of the event {0} is not correct", sse.type));
		}
	}

     //this property is for code readability purpose only
	[JsonIgnore]
	public string ApplicationVersion
	{
		get { return (string)data; }
	}
}
