using System.Collections.Generic;


namespace Connecter.Tools
{
  /// <summary>
  /// Represents general interface for match pattern.
  /// </summary>
  public interface IMatchPattern
  {
    #region Properties

    /// <summary>
    /// List of match pattern entries, in order.
    /// </summary>
    IEnumerable<IMatchPatternEntry> PatternEntries
    { get; }


    /// <summary>
    /// Gets or sets whether pattern is active or not.
    /// </summary>
    bool IsActive
    { get; set; }

    /// <summary>
    /// Gets whether pattern is empty. Pattern is empty when pattern entries list is empty.
    /// </summary>
    bool IsEmpty
    { get; }

    #endregion


    #region Methods

    /// <summary>
    /// Gets whethe pattern is equal to another pattern.
    /// </summary>
    bool Equals(IMatchPattern other);

    #endregion

  }
}
