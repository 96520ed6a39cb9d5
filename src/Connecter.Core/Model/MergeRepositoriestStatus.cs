/*
 * Successful is zero; every other value names the reason a repository merge did not proceed.
 */
namespace Connecter.Model
{
    public enum MergeRepositoriestStatus
    {
        Successful = 0,
        TargetRepositoryIsNotContained = 1,
        TargetRepositoryPathIsMissingInFS = 2,
        SourceAndTargetAreFromTheSameTree = 3,
        CannotMergeRepositoriesWithVersionedItems = 4,
        CannotMergeRepositoriesWithItemsWithFeedback = 5
    }
}
