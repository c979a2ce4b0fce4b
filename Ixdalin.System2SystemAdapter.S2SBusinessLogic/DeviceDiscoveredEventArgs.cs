/*
 * Immutable event data pairing a system type with a connection name, stored as passed without
 * validation and exposed only through read-only properties.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;

public class DeviceDiscoveredEventArgs : EventArgs
{
  private readonly string m_connectionName;
  private readonly string m_sytemType;

  public string SystemType
  {
    get
    {
      return m_sytemType;
    }
  }

  public string ConnectionName
  {
    get
    {
      return m_connectionName;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public DeviceDiscoveredEventArgs(string systemType, string connectionName)
  {
    m_sytemType = systemType;
    m_connectionName = connectionName;
  }
}
