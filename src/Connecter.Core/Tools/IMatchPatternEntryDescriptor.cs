/*
 * Describes a kind of pattern entry: its type, display and example text, ordering priority, and
 * whether its value is writable.
 */
namespace Connecter.Tools
{  
  public interface IMatchPatternEntryDescriptor
  {
    #region Properties

    double OrderingPriority
    { get; }


    string EntryDisplayName
    {get;}


    string ExampleString
    { get; }


    string PreviewString
    { get; }


    bool IsEntryWritable
    { get; }


    PatternEntryType EntryType
    { get; }

    #endregion
  }
}
