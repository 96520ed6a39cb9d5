/*
 * Represents one asset entry inside an Unreal package file as an item in the previews list. It
 * keeps the package item and the entry's file name through the base class, and shows the entry's
 * path inside the package as its tooltip. It opts out of drag-and-drop and of thumbnail loading.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel.CuapAssetsTab
{
    internal class UAssetInfoViewModel : AssetViewModelBase
    {
        private readonly UAssetsPackageTabViewModel mParent;

        public UAssetInfoViewModel(
            UAssetsPackageTabViewModel parent,        
            IBaseItem asset,
            FileName fileName, string relativeFilePath) : base(
                parent.ItemTypeSystem, asset, fileName)
        {
            mParent = parent;

            // The tooltip is the entry's path relative to the package, not a path on disk.
            mTooltip = relativeFilePath;
        }

        public override DataObject GetDataObject()
        {
            // Assets are already part of the model, they shouldn't be dragged in as new files
            return null;
        }

        public override Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation)
        {
            // This returns an already completed task with no image data, so no thumbnail read or
            // other I/O happens for package entries.
            return Task.FromResult(GetImageDataProviderResult.WithoutImageData);
        }
    }
}
