/*
 * Fills the 3ds Max properties panel for one item. It starts from a shared placeholder of eight
 * labelled rows with empty values, then asks the max files manager for the item's scene info. From
 * that it rebuilds all eight rows, taking the version and renderer from the item's
 * MaxFileFormatData and the counts from the scene info. Both RunCoreAsync and any file description
 * change go through RefreshDisplayInfoAsync, and OnDispose unhooks the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.UI.Items.DisplayingMetadata.Max
{
    internal class MaxItemDisplayInfoProvider : ItemDisplayInfoProviderBase
    {
        private readonly IMaxFilesManager mMaxFilesManager;
        private readonly IBaseItem mItem;
        /// <summary>
        /// Shared by all instances; its labels match those built in GetProperties, in the same
        /// order, so loading only fills in values.
        /// </summary>
        private static ItemDisplayInfo mEmptyDisplayInfo = new ItemDisplayInfo(GetWithDefaultValues());

        private static IEnumerable<ItemPropertyDisplayInfo> GetWithDefaultValues()
        {
            return new[]
            {
                ItemPropertyDisplayInfo.WithEmptyValue("3ds Max version"),
                ItemPropertyDisplayInfo.WithEmptyValue("Renderer"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of faces"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of vertices"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of objects"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of shapes"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of lights"),
                ItemPropertyDisplayInfo.WithEmptyValue("Number of cameras")
            };
        }

        public MaxItemDisplayInfoProvider(IMaxFilesManager maxFilesManager, IBaseItem item, CancellationToken cancellation)
            : base(mEmptyDisplayInfo, cancellation)
        {
            mMaxFilesManager = maxFilesManager;
            mItem = item;
            mItem.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
        }

        protected override Task RunCoreAsync()
        {
            return RefreshDisplayInfoAsync();
        }

        private async Task RefreshDisplayInfoAsync()
        {
            var result = await mMaxFilesManager.GetMaxFileSceneInfoAsync(mItem, mCancellation).ConfigureAwait(false);

            // If the lookup fails, DisplayInfo keeps its previous value.
            if (result.IsSuccessful)
            {
                DisplayInfo = new ItemDisplayInfo(GetProperties(result.Value));
            }
        }

        private IEnumerable<ItemPropertyDisplayInfo> GetProperties(ISceneInfo sceneInfo)
        {
            // Expects FileFormatData to be a MaxFileFormatData. With any other type the as cast
            // yields null, and reading data.MaxVersion below throws.
            var data = mItem.FileFormatData as MaxFileFormatData;

            return new[]
            {
                new ItemPropertyDisplayInfo("3ds Max version", data.MaxVersion),
                new ItemPropertyDisplayInfo("Renderer", data.Renderer.Name),
                new ItemPropertyDisplayInfo("Number of faces", sceneInfo.HasFaces ? sceneInfo.FacesCount.ToString() : string.Empty),
                new ItemPropertyDisplayInfo("Number of vertices", sceneInfo.HasVertices ? sceneInfo.VerticesCount.ToString() : string.Empty),
                new ItemPropertyDisplayInfo("Number of objects", sceneInfo.HasObjects ? sceneInfo.ObjectsCount.ToString() : string.Empty),
                new ItemPropertyDisplayInfo("Number of shapes", sceneInfo.HasShapes ? sceneInfo.ShapesCount.ToString() : string.Empty),
                new ItemPropertyDisplayInfo("Number of lights", sceneInfo.HasLights ? sceneInfo.LightsCount.ToString() : string.Empty),
                new ItemPropertyDisplayInfo("Number of cameras", sceneInfo.HasCameras ? sceneInfo.CamerasCount.ToString() : string.Empty)
            };
        }

        private void OnFileDescriptionPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs on any file description property change and calls the refresh directly rather
            // than through the base class run.
            RefreshDisplayInfoAsync();
        }

        protected override void OnDispose()
        {
            mItem.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
        }
    }
}
