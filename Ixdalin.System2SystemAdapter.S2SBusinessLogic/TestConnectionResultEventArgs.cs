namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;

/// <summary>
/// Event data for the outcome of a test connection request. It is keyed by system type and system
/// name so each result can be matched to its request.
/// </summary>
public class TestConnectionResultEventArgs : EventArgs
{
  private readonly string m_systemType;
  private readonly string m_systemName;
  private readonly bool m_testSuccess;

  /// <summary>
  /// Gets the system type.
  /// </summary>
  public string SystemType
  {
    get
    {
      return m_systemType;
    }
  }

  /// <summary>
  /// Gets the system name.
  /// </summary>
  public string SystemName
  {
    get
    {
      return m_systemName;
    }
  }

  /// <summary>
  /// Gets the test result.
  /// </summary>
  public bool TestSuccess
  {
    get
    {
      return m_testSuccess;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public TestConnectionResultEventArgs(string systemType, string systemName, bool testSuccess)
  {
    m_systemType = systemType;
    m_systemName = systemName;
    m_testSuccess = testSuccess;
  }
}
