using System;
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Ixdalin.CalnoTor.Utilities;

public static class HttpContextExtensions
{
    private const string REVERSE_PROXY_FORWARDED_HEADER = "X-Forwarded-For";

    /// <summary>
    /// A request is local only if it arrives from loopback or from the server's own address, and
    /// every X-Forwarded-For entry, when present, parses as a loopback address.
    /// </summary>
    public static bool IsLocalRequest(this HttpContext context)
    {
		if (context == null)
			throw new ArgumentNullException("context");
		
		//when the system is hosted in reverse proxy environment, we can use 'REVERSE_PROXY_FORWARDED_HEADER' to exract the origin IP Address
		//in a standalone environment 'REVERSE_PROXY_FORWARDED_HEADER is not provided
		bool isLocal = context.Connection.RemoteIpAddress.Equals(context.Connection.LocalIpAddress) || IPAddress.IsLoopback(context.Connection.RemoteIpAddress);

		if (isLocal)
		{
			string? forwardedFor = context.Request.Headers[REVERSE_PROXY_FORWARDED_HEADER];

			if (! string.IsNullOrWhiteSpace(forwardedFor))
			{
				foreach (string address in forwardedFor.Split(','))
				{
					// An entry that does not parse also makes the request non-local.
					if (! IPAddress.TryParse(address.Trim(), out IPAddress? iPAddress) || ! IPAddress.IsLoopback(iPAddress))
					{
						isLocal = false;
						break;
					}
				}
			}
		}

		return isLocal;
	}
}
