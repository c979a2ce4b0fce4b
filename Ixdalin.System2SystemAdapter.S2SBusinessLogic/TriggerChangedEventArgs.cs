/*
 * Immutable event data for a trigger value change. MqttServerClient builds it from a six-segment
 * Triggers topic, taking segments 2 to 5 and the JSON payload's Value.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;

public class TriggerChangedEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_systemName;
  private readonly string m_triggerType;
  private readonly string m_triggerName;
  private readonly string m_eventValue;

  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  public string SystemName
  {
    get
    {
      return m_systemName;
    }
  }

  public string TriggerType
  {
    get
    {
      return m_triggerType;
    }
  }

  public string TriggerName
  {
    get
    {
      return m_triggerName;
    }
  }

  public string EventValue
  {
    get
    {
      return m_eventValue;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public TriggerChangedEventArgs(string systemType, string systemName, string triggerType,
    string triggerName, string value)
  {
    // The parameter order is systemType, systemName, triggerType, triggerName, value, which
    // differs from the assignment order here, so callers must pass the four strings in that order.
    m_systemType = systemType;
    m_triggerType = triggerType;
    m_systemName = systemName;
    m_triggerName = triggerName;
    m_eventValue = value;
  }
}
