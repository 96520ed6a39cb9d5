/*
 * Kinds of pattern change: entry added, entry removed, or reset.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    public enum MatchPatternAction
    {
        EntryAdded,
        EntryRemoved,
        Reset
    }
}
