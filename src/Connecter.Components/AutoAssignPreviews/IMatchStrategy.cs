/*
 * Single strategy contract: Match works on an ItemPreviewsMatch with a previews directory
 * enumerator and returns nothing.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.AutoAssignPreviews
{
    internal interface IMatchStrategy
    {
        void Match(ItemPreviewsMatch match, MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator);
    }
}
