using System.Collections.Generic;


namespace Connecter.Tools
{
  /// <summary>
  /// Represents class for match pattern building.
  /// </summary>
  public interface IMatchPatternBuilder
  {
    #region Properties

    /// <summary>
    /// List of all pattern entry descriptors
    /// </summary>
    IEnumerable<IMatchPatternEntryDescriptor> ItemDescriptors
    { get; }


    /// <summary>
    /// List of allowed pattern entry descriptors at currect moment.
    /// Null, if builder has build limit exceeded.
    /// </summary>
    IEnumerable<IMatchPatternEntryDescriptor> AllowedEntryDescriptors
    { get; }


    /// <summary>
    /// List of all entries in pattern.
    /// </summary>
    IEnumerable<IMatchPatternEntry> PatternEntries
    { get; }


    /// <summary>
    /// Gets whether builder is active or not.
    /// </summary>
    bool IsActive
    { get; set; }


    /// <summary>
    /// Gets whether created pattern is empty.
    /// </summary>
    bool IsPatternEmpty
    { get; }


    /// <summary>
    /// Gets whether crested pattern is valid according to build limit.
    /// When pattern is valid, it can consist only described maximum number of pattern entries.
    /// </summary>
    bool IsPatternValid
    { get; }

    #endregion


    #region Events

    /// <summary>
    /// Occurs when collection of pattern entries (and thus pattern) is changed.
    /// </summary>
    event MatchPatternChangedEventHandler PatternChanged;

    #endregion


    #region Methods

    /// <summary>
    /// Initializes builder with specified set of pattern entries to start, and active state.
    /// </summary>
    void Initialize(IEnumerable<IMatchPatternEntry> entriesToStart, bool isActive);

    /// <summary>
    /// Resets builder.
    /// </summary>
    void ResetBuild();

    /// <summary>
    /// Starts pattern build - i.e. loads copies of entries in current set of builded patterns.
    /// </summary>
    void StartBuild();

    /// <summary>
    /// Gets whether builder can add more pattern entries.
    /// </summary>
    bool CanAddMoreEntries();

    /// <summary>
    /// Checks if builder can add pattern entry of specified type.
    /// </summary>
    bool CanAddPatternEntry(PatternEntryType type);

    /// <summary>
    /// Gets whether it is possible to add a pattern entry of specified type.
    /// Adds pattern entry of specified type to the end of pattern entries list, if possible.
    /// </summary>
    bool AddPatternEntry(PatternEntryType type);

    /// <summary>
    /// Gets whether it is possible to add a pattern entry of specified type, with given string representation.
    /// Adds pattern entry of specified type with specified string representation to the end of pattern entries list, if possible.
    /// </summary>
    bool AddPatternEntry(PatternEntryType type, string value);

    /// <summary>
    /// Gets whether it is possible to edit existing pattern entry, and changes its string representation to specified.
    /// </summary>
    bool EditPatternEntry(IMatchPatternEntry entry, string newValue);

    /// <summary>
    /// Gets whether it is possible to remove last entry from pattern.
    /// Removes last pattern entry, if possible.
    /// </summary>
    bool RemoveLastEntry();

    #endregion
  }
}
