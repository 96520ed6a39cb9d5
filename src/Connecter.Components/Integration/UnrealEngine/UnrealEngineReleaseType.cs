/*
 * Unreal Engine release kind: official or early access.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal enum UnrealEngineReleaseType
  {
    Official,
    EarlyAccess,
  }
}
