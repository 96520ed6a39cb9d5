/*
 * Exported through MEF as a single shared factory for image items. It gets the image files manager
 * by constructor injection, accepts an item when that manager reports it as an image, and passes
 * the same manager to each provider it creates.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items.DisplayingMetadata.Images
{
    [Export(typeof(IItemDisplayInfoProviderFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImageItemDisplayInfoProviderFactory : IItemDisplayInfoProviderFactory
    {
        private readonly IImageFilesManager mImageFilesManager;

        public string Title
        {
            get { return "IMAGE PROPERTIES"; }
        }

        [ImportingConstructor]
        public ImageItemDisplayInfoProviderFactory(IImageFilesManager imageFilesManager)
        {
            mImageFilesManager = imageFilesManager;
        }

        public bool SupportsItem(IBaseItem item)
        {
            return mImageFilesManager.IsImage(item);
        }

        /// <summary>
        /// Each call returns a new provider that hooks item events until it is disposed.
        /// </summary>
        public IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation)
        {
            return new ImageItemDisplayInfoProvider(mImageFilesManager, item, cancellation);
        }
    }
}
