/*
 * Immutable event data saying whether a connection of a system type is up or down. It carries a
 * connection name, a separate name and the connected flag, all fixed when it is constructed.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;

public class ConnectionStateChangedEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_name;
  private readonly string m_connectionName;
  private readonly bool m_bConnected;

  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  public string ConnectionName
  {
    get
    {
      return m_connectionName;
    }
  }

  public string Name
  {
    get
    {
      return m_name;
    }
  }

  public bool Connected
  {
    get
    {
      return m_bConnected;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public ConnectionStateChangedEventArgs(string systemType, string connectionName, string name, bool connected)
  {
    // Both connectionName and name are strings, so swapping them at a call site still compiles but
    // fills the wrong properties.
    m_systemType = systemType;
    m_connectionName = connectionName;
    m_name = name;
    m_bConnected = connected;
  }
}
