/*
 * Result of expanding a repository: success, not found, not visible in the view, or unexpected
 * failure.
 */
namespace Connecter.UI
{
    public enum ExpandRepositoryResult
    {
        Successful,
        NotFound,
        NotVisibleInView,
        FailedWithUnexpectedError
    }
}
