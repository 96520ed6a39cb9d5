/*
 * Result of extracting a UPackage; Failed comes first, so it is the default.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal enum ExtractUPackageStatus
  {
    Failed,
    Successful
  }
}
