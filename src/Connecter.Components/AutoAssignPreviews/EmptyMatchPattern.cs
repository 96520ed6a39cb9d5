/*
 * Creates an inactive, permanently empty pattern: None is the only allowed type, and the current
 * type None is excluded.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class EmptyMatchPattern : MatchPattern
    {
        public EmptyMatchPattern():base(new[] { PatternEntryType.None })
        {
            IsActive = false;
        }
    }
}
