/*
 * Holds the studio list deserialized from the web library manifest.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudioManifest
    {
        public PreviewStudioManifestForWebLibrary[] Studios { get; set; }
    }
}
