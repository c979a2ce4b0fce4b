namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

/// <summary>
/// Used for both discovered and lost systems. For a lost system MqttServerClient passes the
/// DiscoveryId as the suggested name and null connection properties.
/// </summary>
public class SystemDiscoveredEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_suggestedName;
  private readonly string m_discoveryId;
  private readonly List<SystemProperty> m_connectionProperties;

  /// <summary>
  /// Gets the system type
  /// </summary>
  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  /// <summary>
  /// DiscoveryId: identifies the discovered or lost system
  /// </summary>
  public string DiscoveryId
  {
    get
    {
      return m_discoveryId;
    }
  }

  /// <summary>
  /// Suggested name of the system
  /// </summary>
  public string SuggestedName
  {
    get
    {
      return m_suggestedName;
    }
  }

  /// <summary>
  /// Connection properties to configure a connection
  /// </summary>
  public List<SystemProperty> ConnectionProperties
  {
    get
    {
      return m_connectionProperties;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public SystemDiscoveredEventArgs(string systemType, string discoveryId, string suggestedName, List<SystemProperty>? conprops)
  {
    m_systemType = systemType;
    m_discoveryId = discoveryId;
    m_suggestedName = suggestedName;
    // conprops may be null for a lost system, although ConnectionProperties is not declared
    // nullable, so readers must check it.
    m_connectionProperties = conprops;
  }
}
