/*
 * How a file stands against version control; NotVersioned is 0, so an unset value means
 * unversioned.
 */
namespace Connecter.Model.Items
{
  public enum FileContentStatus
  {
    NotVersioned = 0,
    LatestVersion,
    OlderVersion,
    ContentModified,
    MissingContent
  }
}
