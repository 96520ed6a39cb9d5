/*
 * User-facing texts for preview generation failures, one per constant of the same name in
 * GenerateStudioPreviewsErrorCodes, so a code and its message pair up by name.
 */
namespace Connecter.Components.Integration
{
    public static class GenerateStudioPreviewsErrorMessages
    {
        public const string MissingExternalFiles = "The asset has missing external files";
        public const string AssetHasVersionNewerThanDedicatedInstance = "The asset has a version newer than the dedicated instance";
        public const string MissingPlugins = "Missing plugins";
        public const string CorruptedFile = "The asset is corrupted";
        public const string RenderEnginesMismatch = "Render engines mismatch";
    }
}
