/*
 * Criteria by which two files count as the same or as similar.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
    public enum MatchCriteria
    {
        SameContent, SimilarContent, SameFileName, SimilarFileName, SameFileExtension, SameDateCreation, SameDateModified
    }
}
