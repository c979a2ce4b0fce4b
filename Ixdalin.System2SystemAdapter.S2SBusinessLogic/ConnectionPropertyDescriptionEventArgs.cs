namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

/// <summary>
/// Event data for the connection properties of one system type, pairing their descriptions with
/// their current values.
/// </summary>
public class ConnectionPropertyDescriptionEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly List<SystemPropertyDescription> m_propertyDescription;
  private readonly PropertyValueDictionary m_propertyValues;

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
  /// Gets the connection properties description.
  /// </summary>
  public List<SystemPropertyDescription> Properties
  {
    get
    {
      return m_propertyDescription;
    }
  }

  /// <summary>
  /// Gets the connection properties values.
  /// </summary>
  public PropertyValueDictionary PropertyValues
  {
    get
    {
      return m_propertyValues;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public ConnectionPropertyDescriptionEventArgs(string systemType, List<SystemPropertyDescription> properties, PropertyValueDictionary propertyValues)
  {
    m_systemType = systemType;
    // Both collections are stored by reference and unchecked, so either may be null if the caller
    // passes null.
    m_propertyDescription = properties;
    m_propertyValues = propertyValues;
  }
}
