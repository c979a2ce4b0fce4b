namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Collections.Generic;
using Ixdalin.System2SystemAdapter.ConfigurationInterface.SystemProperties;

/// <summary>
/// Event data for one action type of a system type, with the property descriptions that every
/// action of that type carries.
/// </summary>
public class ActionTypeDescriptionEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_actionType;
  private readonly List<SystemPropertyDescription> m_actionProperties;

  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  /// <summary>
  /// Name of this type of action
  /// </summary>
  public string ActionType
  {
    get
    {
      return m_actionType;
    }
  }

  /// <summary>
  /// Properties describing the properties of each action of this type
  /// </summary>
  public List<SystemPropertyDescription> ActionProperties
  {
    get
    {
      return m_actionProperties;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public ActionTypeDescriptionEventArgs(string systemType, string actionType, List<SystemPropertyDescription> actionProps)
  {
    m_systemType = systemType;
    m_actionType = actionType;
    // The list is kept by reference, not copied, so later changes by the caller show through
    // ActionProperties.
    m_actionProperties = actionProps;
  }
}
