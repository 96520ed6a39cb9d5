/*
 * Holds one pairing of a target-workspace preview whose file is missing with the source-workspace
 * preview found under the same file path.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Tools.RestorePreviewsTool
{
    class PreviewToRelocateData
    {
        public readonly PreviewEntity SourcePreview;
        public readonly PreviewEntity PreviewToRelocate;

        public PreviewToRelocateData(PreviewEntity previewToRelocate, PreviewEntity sourcePreview)
        {
            this.PreviewToRelocate = previewToRelocate;
            this.SourcePreview = sourcePreview;
        }
    }
}
