/*
 * Lists three outcomes of a plugin update: updated, already up to date, or failed.
 */
namespace Connecter.Integration
{
  internal enum UpdatePluginStatus
  {
    Updated,
    AlreadyUpToDate,
    UpdateFailed
  }
}
