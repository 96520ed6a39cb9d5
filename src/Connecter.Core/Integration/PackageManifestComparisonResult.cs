namespace Connecter.Integration
{
    /// <summary>
    /// Version and content are compared separately, so a manifest can be the same version with
    /// newer content.
    /// </summary>
    public enum PackageManifestComparisonResult
    {
        Equal,
        NewerVersion,
        NewerContent,
        OlderVersion,
        OlderContent
    }
}
