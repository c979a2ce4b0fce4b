using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Ixdalin.CalnoTor.Utilities.Json;
using log4net;

namespace Ixdalin.CalnoTor.Utilities
{
	/// <summary>
	/// Implements ILogging interface for logging to UDP port being receved by LogControl
	/// </summary>
	public class UdpLogger : Ixdalin.Omneo.Helpers.BaseClass, ILogging
	{
		private Dispatcher? m_dispatcher;
		private UdpClient m_udpClient;

		private string m_processName;
		private string m_fatalLogDirectory;

		private string m_hostname;
		private int m_port;

		private const int MAXMESSAGESIZE = 1000;
		private const int MAXFATALFILESCNT = 10;

		private readonly ILog m_log4net;

		private enum LogType
		{
			Debug = 0,
			Information = 1,
			Warning = 2,
			Error = 3
		}

		/// <summary>Creates <see cref="Ixdalin.CalnoTor.Utilities.UdpLogger" /> instance.</summary>
		/// <param name="processName">Name to identify log messages with</param>
		/// <param name="configFile">Log4net configuration file</param>
		public UdpLogger(string processName, string configFile, string fatalLogDirectory)
		{
			// The configuration file is checked before any resources are allocated, so a bad path
			// leaves nothing to dispose.
			if (string.IsNullOrWhiteSpace(configFile))
			{
				throw new ArgumentNullException("configFile");
			}
			if (false == File.Exists(configFile))
			{
				throw new ArgumentException("The configuration file does not exist", "configFile");
			}

			// The client is not bound to a destination; host and port are given on each send.
			m_udpClient = new UdpClient();

			m_processName = processName ?? throw new ArgumentNullException("processName");
			// A blank or missing directory falls back to the local application data folder rather
			// than failing.
			if (false == string.IsNullOrWhiteSpace(fatalLogDirectory) && Directory.Exists(fatalLogDirectory))
			{
				m_fatalLogDirectory = fatalLogDirectory;
			}
			else
			{
				m_fatalLogDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			}

			m_log4net = LogManager.GetLogger(processName);

			var configFileInfo = new FileInfo(configFile);
			log4net.Config.XmlConfigurator.Configure(configFileInfo);

			// Debug, Info, Warning and Error calls go through this dispatcher; once it is disposed
			// and nulled, those calls do nothing.
			m_dispatcher = new Dispatcher();
			m_dispatcher.Initialize(null);
		}

		/// <summary>Gets directory path where writes fatal log files in standalone mode</summary>
		public string? FatalLogDirectory
		{
			get { return m_fatalLogDirectory; }
		}

		/// <summary>Gets file search pattern for fatal log files</summary>
		public string? FatalLogSearchPattern
		{
			get { return "LGFATAL_*.txt"; }
		}

		/// <summary>Logging an error message</summary>
		/// <param name="msg">The message</param>
		public void LogError(string msg, params object[] args)
		{
			// The timestamp is taken at call time, so the time logged reflects the caller. The
			// array order must match the unpacking in ExecuteLogging.
			m_dispatcher?.ExecuteMethod(new MethodToInvoke(ExecuteLogging), new object[] { DateTime.Now, LogType.Error, msg, args });
		}

		/// <summary>Logging a warning message</summary>
		/// <param name="msg">The message</param>
		public void LogWarning(string msg, params object[] args)
		{
			m_dispatcher?.ExecuteMethod(new MethodToInvoke(ExecuteLogging), new object[] { DateTime.Now, LogType.Warning, msg, args });
		}

		/// <summary>Logging an info message</summary>
		/// <param name="msg">The message</param>
		public void LogInfo(string msg, params object[] args)
		{
			m_dispatcher?.ExecuteMethod(new MethodToInvoke(ExecuteLogging), new object[] { DateTime.Now, LogType.Information, msg, args });
		}

		/// <summary>Logging a debug message</summary>
		/// <param name="msg">The message</param>
		public void LogDebug(string msg, params object[] args)
		{
			m_dispatcher?.ExecuteMethod(new MethodToInvoke(ExecuteLogging), new object[] { DateTime.Now, LogType.Debug, msg, args });
		}

		/// <summary>Logging a fatal message</summary>
		/// <param name="msg">The message</param>
		public void LogFatal(string msg, params object[] args)
		{
			// Fatal messages bypass the dispatcher and are written synchronously, one file per
			// call, named by tick count.
			string fileName = string.Format(CultureInfo.InvariantCulture, "LGFATAL_{0}.txt", DateTime.Now.Ticks);

			string filePath = Path.Combine(FatalLogDirectory, fileName);

			// Formatting is done only when args are present, so a message containing braces but no
			// args is written as-is.
			string text = (args != null && args.Length > 0) ? string.Format(CultureInfo.InvariantCulture, msg, args) : msg;

			Console.WriteLine(text);

			using (StreamWriter streamWriter = new StreamWriter(filePath))
			{
				try
				{
					streamWriter.WriteLine(m_processName);
					streamWriter.WriteLine(text);
					streamWriter.Flush();
				}
				catch (IOException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
				catch (NotSupportedException)
				{
				}
			}

			DirectoryInfo dirInfo = new DirectoryInfo(FatalLogDirectory);

			// Keeps the newest MAXFATALFILESCNT files and deletes the oldest by creation time
			// first. For example, 12 files lose the 2 oldest.
			List<FileInfo> logFiles = new List<FileInfo>(dirInfo.GetFiles(FatalLogSearchPattern).OrderBy(p => p.CreationTime));

			while (logFiles.Count > MAXFATALFILESCNT)
			{
				logFiles[0].Delete();
				logFiles.RemoveAt(0);
			}
		}

		/// <summary>Sets udp host name and port to send log messages to</summary>
		/// <param name="hostname">Udp host name</param>
		/// <param name="port">Udp port number</param>
		public void SetHostAndPort(string hostname, int port)
		{
			// No validation here; UDP sending stays off until the hostname is non-blank and the
			// port is above 0.
			m_hostname = hostname;
			m_port = port;
		}

		/// <summary>Executes actual logging</summary>
		/// <param name="args">Array of extra arguments</param>
		private void ExecuteLogging(params object[] args)
		{
			// Indices must match the arrays built in the Log methods: time, level, message, format
			// args.
			DateTime dateTime = (DateTime) args[0];
			LogType logLevel = (LogType) args[1];
			string msg = (string) args[2];
			object[] logArgs = (object[]) args[3];

			switch (logLevel)
			{
				case LogType.Debug: { if (logArgs.Length > 0) m_log4net.DebugFormat(CultureInfo.InvariantCulture, msg, logArgs); else m_log4net.Debug(msg); } break;
				case LogType.Information: { if (logArgs.Length > 0) m_log4net.InfoFormat(CultureInfo.InvariantCulture, msg, logArgs); else m_log4net.Info(msg); } break;
				case LogType.Warning: { if (logArgs.Length > 0) m_log4net.WarnFormat(CultureInfo.InvariantCulture, msg, logArgs); else m_log4net.Warn(msg); } break;
				case LogType.Error: { if (logArgs.Length > 0) m_log4net.ErrorFormat(CultureInfo.InvariantCulture, msg, logArgs); else m_log4net.Error(msg); } break;
				// Unreachable for defined LogType values; anything else is logged as Debug.
				default: { if (logArgs.Length > 0) m_log4net.DebugFormat(CultureInfo.InvariantCulture, msg, logArgs); else m_log4net.Debug(msg); } break;
			}

			// The log4net output above always happens; UDP is an extra copy only when a
			// destination is set.
			if ((m_udpClient != null) && (false == string.IsNullOrWhiteSpace(m_hostname)) && (m_port > 0))
			{
				if (logArgs.Length > 0)
				{
					SendUdpPacket(dateTime, logLevel, string.Format(CultureInfo.InvariantCulture, msg, logArgs));
				}
				else
				{
					SendUdpPacket(dateTime, logLevel, msg);
				}
			}
		}

		/// <summary>
		/// Sends log message to 'site local scope' multicast address
		/// </summary>
		private void SendUdpPacket(DateTime dateTime, LogType logLevel, string message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// The cap applies to the message before serialization; the JSON packet is longer
			// because of escaping and the other fields.
			if (message.Length > MAXMESSAGESIZE)
			{
				message = message.Substring(0, MAXMESSAGESIZE);
			}

			// Time of day only, with no date, for example 09:05:03.007.
			string timeText = string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}.{3:D3}", dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);

			string jsonLogString = SerializeObject<JsonLogging>(new JsonLogging(timeText, logLevel.ToString(), m_processName, message));

			Byte[] sendBuffer = System.Text.Encoding.ASCII.GetBytes(jsonLogString);

			// Send failures are swallowed so logging never throws back to the caller.
			try
			{
				m_udpClient.Send(sendBuffer, sendBuffer.Length, m_hostname, m_port);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// Ignore any socket exceptions
			}
			catch (ObjectDisposedException)
			{
				// Ignore disposed exception
			}
		}

		private static string SerializeObject<T>(T valueToSerialize)
		{
			var jsonSerializerOptions = new System.Text.Json.JsonSerializerOptions();
			// Enums are written as camel-case names, and integer values are still accepted.
			jsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter(System.Text.Json.JsonNamingPolicy.CamelCase, true));

			return System.Text.Json.JsonSerializer.Serialize(valueToSerialize, jsonSerializerOptions);
		}

		/// <summary>
		/// Release all allocated managed and unmanaged resources used by this instance.
		/// </summary>
		/// <param name="disposing">Is true when called from Dispose(), otherwise false.</param>
		protected override void Dispose(bool disposing)
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			if (false == Disposed)
			{
				if (disposing)
				{
					// Dispose managed resources (managed objects implementing IDisposable).
					if (m_dispatcher != null)
					{
						// The dispatcher goes first. A send that still reaches the disposed client
						// raises ObjectDisposedException, which SendUdpPacket swallows.
						m_dispatcher.Terminate();
						m_dispatcher.Dispose();
						m_dispatcher = null;
					}

					if (m_udpClient != null)
					{
						m_udpClient.Dispose();
						// A null client makes ExecuteLogging skip the UDP send.
						m_udpClient = null;
					}
				}
				// Dispose unmanaged resources here - no need for this instance
			}
			// The base is called on every call, including repeat calls after disposal.
			base.Dispose(disposing);
		}
	}
}
