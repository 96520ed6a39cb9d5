/*
 * Integer error code constant for an asset that was not located.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal static class UnrealEngineErrorCodes
  {
    public const int AssetNotLocated = 500;
  }
}
