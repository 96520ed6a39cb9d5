namespace Connecter.Tools
{
  /// <summary>
  /// Represents general interface for match pattern entry.
  /// </summary>
  public interface IMatchPatternEntry
  {
    #region Properties

    /// <summary>
    /// Gets descriptor of match pattern entry.
    /// </summary>
    IMatchPatternEntryDescriptor Descriptor
    { get; }


    /// <summary>
    /// Gets string value of match pattern entry.
    /// </summary>
    string Value
    { get; }

    #endregion
  }
}
