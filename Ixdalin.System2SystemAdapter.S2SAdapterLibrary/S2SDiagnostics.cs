/*
 * Every five seconds after Initialize starts a System.Timers.Timer, publishes this process's CPU
 * load and working set through an MqttClient and logs several memory figures at debug level.
 * Shutdown or Dispose stops and releases the timer.
 */
using Ixdalin.CalnoTor.Utilities;
using System;
using System.Diagnostics;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
  public class S2SDiagnostics : IDisposable
  {
    private bool m_disposed = false;
    private ILogging m_logger;
    private MqttClient m_mqttClient;

    private const int DiagnosticsTimerInterval = 5000;
    private Timer m_timer;
    /// <summary>
    /// User processor time seen on the previous tick. It is zero before the first tick, so the
    /// first sample covers all user time since the process started.
    /// </summary>
    private TimeSpan m_lastUsage = TimeSpan.FromSeconds(0);

    public S2SDiagnostics(ILogging logger, MqttClient mqttClient)
    {
      m_mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
      m_logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Initialize()
    {
      m_timer = new Timer(DiagnosticsTimerInterval);
      m_timer.Elapsed += OnTimerElapse;
      m_timer.Start();
    }

    public void Shutdown()
    {
      if (null != m_timer)
      {
        m_timer.Elapsed -= OnTimerElapse; 
        m_timer.Stop();
        m_timer.Dispose();
        m_timer = null;
      }
    }

    private void OnTimerElapse(object sender, ElapsedEventArgs e)
    {


      Process p = Process.GetCurrentProcess();
      TimeSpan ts = p.UserProcessorTime;
      TimeSpan tsDelta = ts.Subtract(m_lastUsage);

      // Percent of one nominal 5000 ms interval spent in user code. For example, 250 ms of new
      // user time gives 250 / 5000 * 100 = 5.
      float processorUsage = (float)tsDelta.TotalMilliseconds / (float)DiagnosticsTimerInterval * 100;

      m_lastUsage = ts;

      m_mqttClient.PublishDiagnoticsInfo(processorUsage, p.WorkingSet64);

      m_logger.LogDebug("WS={0} PMS={1} PSMS={2} PaMS={3}", p.WorkingSet64, p.PrivateMemorySize64, p.PagedSystemMemorySize64, p.PagedMemorySize64);

      p.Dispose();
    }

    /// <summary>
    /// m_disposed makes repeated calls do nothing; unlike Shutdown, this does not detach the
    /// Elapsed handler.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!m_disposed)
      {
        if (disposing)
        {
          if (m_timer != null)
          {
            m_timer.Stop();
            m_timer.Dispose();
            m_timer = null;

            }
        }
        m_disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
