/*
 * Serves one TLS-wrapped TCP connection for a panel object. Initialize performs the server-side
 * handshake, subscribes to the panel's change events and starts a listen thread. That thread
 * reassembles incoming command frames, passes each to the panel's HandleCommand and writes back
 * any response. Panel events become single-item PanelStatusMessage frames that SendStatusMessage
 * pushes to the client. Every stream write happens under m_sendLocker, so a response and a status
 * push cannot interleave on the stream. Shutdown stops the thread and removes the subscriptions.
 * OnConnectionLost is raised on whichever thread detects the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Ixdalin.BGSeriesControlPanel.OpenInterface {
	public class ConnectionLostEventArgs : EventArgs {
		public ConnectionLostEventArgs() {
		}
	}

	public class BGSeriesControlPanelOpenInterfaceServer : IDisposable {
		/// <summary>
		/// Size of each read chunk. MESSAGEBUFFERSIZE is the reassembly buffer that keeps partial
		/// and queued command frames between reads.
		/// </summary>
		private const int BUFFERSIZE = 2048;
		private const int MESSAGEBUFFERSIZE = 20480;
		private readonly object m_sendLocker = new object();
		private X509Certificate m_serverCertificate;

		/// <summary>
		/// Becomes true only after a successful handshake. It rejects a second Initialize until
		/// Shutdown clears it.
		/// </summary>
		private bool m_bInitialized;
		private bool m_bConnected;
		private TcpClient m_client;
		private SslStream m_sslStream;
		private Thread m_listenThread;
		private IBGSeriesControlPanel m_panel;

		public event EventHandler<ConnectionLostEventArgs> OnConnectionLost;

		/// <summary>
		/// Releases the client and the stream only. The event subscriptions and the listen thread
		/// are handled by Shutdown.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (m_client != null) {
					m_client.Dispose();
					m_client = null;
				}

				if (m_sslStream != null) {
					m_sslStream.Dispose();
					m_sslStream = null;
				}
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region public methods
		public BGSeriesControlPanelOpenInterfaceServer() {
		}

		/// <summary>
		/// Returns false without side effects when any argument is null or the instance is already
		/// initialized. If the handshake fails, the subscriptions are undone and both stream and
		/// client are closed, so the passed TcpClient cannot be reused.
		/// </summary>
		public Boolean Initialize(IBGSeriesControlPanel panel, TcpClient client, X509Certificate serverCertificate) {
			Boolean b = false;

			if (panel != null && client != null && serverCertificate != null && !m_bInitialized) {
				m_panel = panel;
				// Handlers are attached before the handshake. An event raised during the handshake
				// reaches SendStatusMessage while m_bConnected is still false, so it is dropped.
				m_panel.ConfigurationChanged += new EventHandler<ConfigurationChangedEventArgs>(OnConfigurationChanged);
				m_panel.PointStateChanged += new EventHandler<PointStateChangedEventArgs>(OnPointStateChanged);
				m_panel.OutputStateChanged += new EventHandler<OutputStateChangedEventArgs>(OnOutputStateChanged);
				m_panel.DoorStateChanged += new EventHandler<DoorStateChangedEventArgs>(OnDoorStateChanged);
				m_panel.AreaStateChanged += new EventHandler<AreaStateChangedEventArgs>(OnAreaStateChanged);

				m_client = client;
				m_serverCertificate = serverCertificate;

				// leaveInnerStreamOpen is false, so disposing the SslStream also disposes the
				// client's network stream.
				m_sslStream = new SslStream(m_client.GetStream(), false);

				try {
					if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
						// Restricts the handshake to TLS 1.2, requests no client certificate and
						// enables certificate revocation checking.
						m_sslStream.AuthenticateAsServer(m_serverCertificate, false, SslProtocols.Tls12, true);
					}
					else {
						// also allow the only cipher suite that the client offers on Linux (TLS_RSA_WITH_AES_256_CBC_SHA)
						m_sslStream.AuthenticateAsServer(new SslServerAuthenticationOptions {
							ServerCertificate = m_serverCertificate, EnabledSslProtocols = SslProtocols.Tls12, CertificateRevocationCheckMode = X509RevocationMode.Online,
							CipherSuitesPolicy = new CipherSuitesPolicy(new[] { TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384, TlsCipherSuite.TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256, TlsCipherSuite.TLS_RSA_WITH_AES_256_CBC_SHA })
						});
					}
					// Limits each write to 5000 ms. No read timeout is set, so the listen thread
					// blocks in Read until data arrives, the stream closes or an error occurs.
					m_sslStream.WriteTimeout = 5000;
					b = true;
				}
				catch (IOException) {
				}
				catch (AuthenticationException) {
				}

				if (b) {
					// The flag must be set before the thread starts, because OnListen only loops
					// while it is true.
					m_bConnected = true;
					m_listenThread = new Thread(new ThreadStart(OnListen));
					m_listenThread.Start();
				}
				else {
					// Removing with new delegate instances works because delegates compare equal
					// by target and method.
					m_panel.ConfigurationChanged -= new EventHandler<ConfigurationChangedEventArgs>(OnConfigurationChanged);
					m_panel.PointStateChanged -= new EventHandler<PointStateChangedEventArgs>(OnPointStateChanged);
					m_panel.OutputStateChanged -= new EventHandler<OutputStateChangedEventArgs>(OnOutputStateChanged);
					m_panel.DoorStateChanged -= new EventHandler<DoorStateChangedEventArgs>(OnDoorStateChanged);
					m_panel.AreaStateChanged -= new EventHandler<AreaStateChangedEventArgs>(OnAreaStateChanged);

					m_sslStream.Close();
					m_sslStream.Dispose();
					m_sslStream = null;

					m_client.Close();
					m_client.Dispose();
					m_client = null;
				}

				m_bInitialized = b;
			}

			return b;
		}

		/// <summary>
		/// The order matters. The flag is cleared first, then the thread is given time to leave,
		/// and only then are the stream and client closed and the handlers detached.
		/// </summary>
		public void Shutdown() {
			m_bInitialized = false;

			// Taking the lock waits for any write in progress, and no send starts its write after
			// this flag is false.
			lock (m_sendLocker) {
				m_bConnected = false;
			}

			if (m_listenThread != null) {
				// Waits at most one second, for example while the thread is blocked in Read. The
				// reference is dropped either way.
				m_listenThread.Join(1000);
				m_listenThread = null;
			}

			if (m_sslStream != null) {
				m_sslStream.Close();
				m_sslStream.Dispose();
				m_sslStream = null;
			}

			if (m_client != null) {
				m_client.Close();
				m_client = null;
			}

			if (m_panel != null) {
				m_panel.ConfigurationChanged -= new EventHandler<ConfigurationChangedEventArgs>(OnConfigurationChanged);
				m_panel.PointStateChanged -= new EventHandler<PointStateChangedEventArgs>(OnPointStateChanged);
				m_panel.OutputStateChanged -= new EventHandler<OutputStateChangedEventArgs>(OnOutputStateChanged);
				m_panel.DoorStateChanged -= new EventHandler<DoorStateChangedEventArgs>(OnDoorStateChanged);
				m_panel.AreaStateChanged -= new EventHandler<AreaStateChangedEventArgs>(OnAreaStateChanged);
				m_panel = null;
			}
		} 
		#endregion

		#region events
		private void OnConfigurationChanged(Object sender, ConfigurationChangedEventArgs e) {
			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new ConfigurationChangeStatusItem(e.CRC));

			SendStatusMessage(psm);
		}

		/// <summary>
		/// Each change handler wraps only the one changed number and state in a new single-entry
		/// status item and message.
		/// </summary>
		private void OnPointStateChanged(Object sender, PointStateChangedEventArgs e) {
			List<PointStateStatusItem.PointStateEntry> x = new List<PointStateStatusItem.PointStateEntry>();
			x.Add(new PointStateStatusItem.PointStateEntry(e.Number, e.State));

			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new PointStateStatusItem(x));

			SendStatusMessage(psm);
		}

		private void OnOutputStateChanged(Object sender, OutputStateChangedEventArgs e) {
			List<OutputStateStatusItem.OutputStateEntry> y = new List<OutputStateStatusItem.OutputStateEntry>();
			y.Add(new OutputStateStatusItem.OutputStateEntry(e.Number, e.State));

			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new OutputStateStatusItem(y));

			SendStatusMessage(psm);
		}

		private void OnDoorStateChanged(Object sender, DoorStateChangedEventArgs e) {
			List<DoorStateStatusItem.DoorStateEntry> d = new List<DoorStateStatusItem.DoorStateEntry>();
			d.Add(new DoorStateStatusItem.DoorStateEntry(e.Number, e.State));

			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new DoorStateStatusItem(d));

			SendStatusMessage(psm);
		}

		private void OnAreaStateChanged(Object sender, AreaStateChangedEventArgs e) {
			List<AreaOnOffStatusItem.AreaOnOffStateEntry> areaOnOffStates = new List<AreaOnOffStatusItem.AreaOnOffStateEntry>();
			areaOnOffStates.Add(new AreaOnOffStatusItem.AreaOnOffStateEntry(e.Number, e.State));

			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new AreaOnOffStatusItem(areaOnOffStates));

			SendStatusMessage(psm);
		}

		/// <summary>
		/// On an IOException the flag is cleared inside the lock, so later sends skip the write and
		/// this method does not raise OnConnectionLost a second time.
		/// </summary>
		private void SendStatusMessage(PanelStatusMessage psm) {
			lock (m_sendLocker) {
				if (m_bConnected) {
					try {
						m_sslStream.Write(psm.Marshal);
					}
					catch (IOException) {
						m_bConnected = false;
						OnConnectionLost?.Invoke(this, new ConnectionLostEventArgs());
					}
				}
			}
		}
		#endregion events

		/// <summary>
		/// Unlike SendStatusMessage, an IOException from Write is not caught here, so it reaches
		/// the caller and m_bConnected stays unchanged.
		/// </summary>
		public void SendEventLog(String text) {
			EventLogEntriesStatusItem.EventLogEntry event_log_entry = new EventLogEntriesStatusItem.EventLogEntry(text);
			List<EventLogEntriesStatusItem.EventLogEntry> event_log_entries = new List<EventLogEntriesStatusItem.EventLogEntry>();
			event_log_entries.Add(event_log_entry);

			PanelStatusMessage psm = new PanelStatusMessage();
			psm.AddStatusItem(new EventLogEntriesStatusItem(event_log_entries));

			lock (m_sendLocker) {
				if (m_bConnected) {
					m_sslStream.Write(psm.Marshal);
				}
			}
		}

		/// <summary>
		/// Runs on the listen thread. It appends each chunk at offset in message and then handles
		/// every complete frame that is at the front of the buffer.
		/// </summary>
		private void OnListen() {
			byte[] buffer = new byte[BUFFERSIZE];
			byte[] message = new byte[MESSAGEBUFFERSIZE];
			int offset = 0;

			while (m_bConnected) {
				try {
					int bytesRead = m_sslStream.Read(buffer, 0, BUFFERSIZE);

					if (bytesRead > 0) {
						Array.Copy(buffer, 0, message, offset, bytesRead);
						offset += bytesRead;

						// A frame's total size is the byte at LENGTHPOSITION plus 2. Example: a
						// length byte of 5 needs 7 buffered bytes. Fewer bytes wait for the next
						// read.
						while (offset >= 3 && offset >= (message[BGSeriesControlPanelCommand.LENGTHPOSITION] + 2)) {
							int length = message[BGSeriesControlPanelCommand.LENGTHPOSITION] + 2;
							// ParseCommand receives the buffer starting at the current frame.
							// HandleCommand runs on this thread, not on the thread that raises
							// panel events.
							BGSeriesControlPanelResponse response = m_panel.HandleCommand(BGSeriesControlPanelCommand.ParseCommand(message));
							offset -= length;
							// Shifts the remaining bytes of later frames to index 0 so that the
							// next frame starts at the front.
							Array.Copy(message, length, message, 0, offset);

							if (response != null) {
								lock (m_sendLocker) {
									if (m_bConnected) {
										m_sslStream.Write(response.Marshal);
									}
								}
							}
						}
					}
					else {
						// A zero-byte read means the peer closed the stream.
						m_bConnected = false;
						OnConnectionLost?.Invoke(this, new ConnectionLostEventArgs());
					}
				}
				catch (IOException) {
					m_bConnected = false;

					OnConnectionLost?.Invoke(this, new ConnectionLostEventArgs());
				}
			}
		}
	}
}
