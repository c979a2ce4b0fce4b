/*
 * Immutable event data carrying the action or trigger type descriptions of one system, identified
 * by system type and name. MqttServerClient raises it for four-segment Actions and Triggers
 * messages.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

public class TypeDescriptionsEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_systemName;
  /// <summary>
  /// Null when the description message had an empty payload, so handlers must check before
  /// enumerating instead of expecting an empty collection.
  /// </summary>
  private readonly IReadOnlyCollection<TypeDescription>? m_typeDescriptions;

  /// <summary>
  /// Returns type
  /// </summary>
  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  /// <summary>
  /// Returns name
  /// </summary>
  public string SystemName
  {
    get
    {
      return m_systemName;
    }
  }

  /// <summary>
  /// Each type: Name and Properties
  /// </summary>
  public IReadOnlyCollection<TypeDescription>? TypeDescriptions
  {
    get
    {
      return m_typeDescriptions;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public TypeDescriptionsEventArgs(string systemType, string systemName, IReadOnlyCollection<TypeDescription>? typeDescriptions)
  {
    m_systemType = systemType;
    m_systemName = systemName;
    m_typeDescriptions = typeDescriptions;
  }
}
