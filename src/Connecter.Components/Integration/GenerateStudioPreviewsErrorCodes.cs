/*
 * Error codes for studio preview generation, numbered from 401 upward, each matched by a
 * same-named text in GenerateStudioPreviewsErrorMessages.
 */
namespace Connecter.Components.Integration
{
    public static class GenerateStudioPreviewsErrorCodes
    {
        public const int MissingExternalFiles = 401;
        public const int AssetHasVersionNewerThanDedicatedInstance = 402;
        public const int MissingPlugins = 403;
        public const int CorruptedFile = 404;
        public const int RenderEnginesMismatch = 405;
    }
}
