/*
 * Tells whether putting an entry in a list added it, updated it or skipped it as a duplicate.
 */
namespace Connecter
{
    public enum AddOrUpdateEntryInListResult
    {
        Added,
        Updated,
        SkippedDuplicate
    }
}
