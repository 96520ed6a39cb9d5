/*
 * Creates an inactive pattern that stays empty, because None is allowed only as the current type,
 * which is always excluded.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class DefaultExcludePattern: MatchPattern
    {
        public DefaultExcludePattern(): base(new[] { PatternEntryType.None })
        {
            IsActive = false;
        }
    }
}
