/*
 * Outcome of creating or updating a package, with explicit numeric values.
 */
namespace Connecter.Components.Integration
{
    internal enum CreateOrUpdatePackageStatus
    {
        Created = 0,
        NotUpdated = 1,
        UpdatedFromNewVersion = 2,
        UpdatedWithNewContent = 3
    }
}
