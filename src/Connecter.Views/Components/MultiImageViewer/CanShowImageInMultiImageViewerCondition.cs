/*
 * A shared MEF export, one instance per container, that decides whether a file extension can be
 * shown in the multi-image viewer. It asks the previews generator whether that image format is
 * supported.
 */
namespace Connecter.Components.MultiImageViewer
{
    using IO;
    using Model;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICanShowImageInMultiImageViewerCondition))]
    internal class CanShowImageInMultiImageViewerCondition : ICanShowImageInMultiImageViewerCondition
    {
        /// <summary>
        /// Set once by the importing constructor and used for every CanShow call.
        /// </summary>
        private readonly IPreviewsGenerator mPreviewsGenerator;

        [ImportingConstructor]
        public CanShowImageInMultiImageViewerCondition(IPreviewsGenerator previewsGenerator)
        {
            this.mPreviewsGenerator = previewsGenerator;
        }

        public bool CanShow(FileExtension format)
        {
            return mPreviewsGenerator.IsImageFormatSupported(format);
        }
    }
}
