/*
 * Outcome of fetching version content bytes; it has no directory cases, so
 * FailedWithUnexpectedError is 3 here but 5 in the download statuses, and the two enums must not
 * be cast into each other.
 */
namespace Connecter.Model.Items
{
  public enum GetVersionFileContentStatus
  {
    Successful = 0,
    Cancelled,
    MissingFileContent,
    FailedWithUnexpectedError
  }
}
