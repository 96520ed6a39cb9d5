/*
 * Extends the studio manifest with a flag marking user-added studios.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class PreviewStudioManifestWithUserAddedFlag : PreviewStudioManifest
	{
        public bool IsUserAdded { get; set; }
    }
}
