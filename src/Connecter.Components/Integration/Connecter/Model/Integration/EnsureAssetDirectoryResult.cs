/*
 * Outcome of ensuring an asset directory; None is explicitly zero, the enum's default value.
 */
namespace Connecter.Model.Integration
{
  internal enum EnsureAssetDirectoryResult
  {
    None = 0,
    Success,
    Failed,
    RejectedByUser,
    PathNotSupported
  }
}
