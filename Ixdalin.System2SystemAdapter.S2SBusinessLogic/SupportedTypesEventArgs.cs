/*
 * Wraps a list of supported type names as event data. The list is kept by reference, so later
 * changes made through the List passed in show up in Types.
 */
namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic;

using System;
using System.Collections.Generic;

public class SupportedTypesEventArgs : EventArgs
{
  private readonly List<string> m_supportedTypes;

  /// <summary>
  /// Supported types.
  /// </summary>
  public IReadOnlyCollection<string> Types
  {
    get
    {
      return m_supportedTypes;
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  public SupportedTypesEventArgs(List<string> types)
  {
    m_supportedTypes = types;
  }
}
