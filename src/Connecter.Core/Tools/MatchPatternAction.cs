/*
 * Kinds of change to a pattern: entry added, entry removed, or reset.
 */
namespace Connecter.Tools
{
  public enum MatchPatternAction
  {
    EntryAdded, EntryRemoved, Reset
  }
}
