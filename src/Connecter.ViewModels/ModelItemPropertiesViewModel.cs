/*
 * Properties panel for 3ds Max files, exported through MEF as one shared instance. For an item
 * accepted by IsMaxFile, scene information is requested asynchronously from IMaxFilesManager. The
 * results, together with the version and renderer from the file's format data, replace the eight
 * property lines. A reset restores lines that hold only labels and cancels any request in flight.
 * A new request, or a file description change, also cancels the previous one before starting
 * again.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;


namespace Connecter.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("ModelItemPropertiesViewModel")]
    [Export(typeof (IItemPropertiesViewModel))]
    class ModelItemPropertiesViewModel : ItemPropertiesViewModelBase
    {
        #region Private vars

        readonly IMaxFilesManager mMaxFilesManager;
        /// <summary>
        /// This is non-null only while a scene-info request is pending; it is cleared on completion
        /// or cancellation.
        /// </summary>
        CancellationTokenSource mGetSceneInfoCancellation;

        #endregion

        #region Properties

        public override string Title { get { return "3D FILE"; } }
        public override string PropertiesCategory { get { return ItemPropertiesCategories.ModelItemProperties; } }

        #endregion

        [ImportingConstructor]
        public ModelItemPropertiesViewModel(IDispatcherService dispatcherService, IMaxFilesManager maxFilesManager)
            : base(dispatcherService)
        {
            mMaxFilesManager = maxFilesManager;
        }

        protected override void ResetState()
        {
            // The values are cleared to label-only lines, and any pending request is abandoned.
            ResetProperties();
            CancelGetSceneInfo();
        }

        #region Private methods
        protected override bool CanShowItemProperties(IBaseItem item)
        {
            return item.IsMaxFile();
        }

        protected override void ShowItemProperties()
        {
            // With no item, no request is made and the current lines stay as they are.
            if (Item == null)
                return;

            // The earlier token is cancelled first, so only the newest request holds a live token.
            CancelGetSceneInfo();

            mGetSceneInfoCancellation = new CancellationTokenSource();
            var token = mGetSceneInfoCancellation.Token;
            // Errors are only logged, which leaves the previous property lines in place.
            mMaxFilesManager.GetMaxFileSceneInfoAsync(Item, token)
                .CaptureContext(token)
                .OnError(ex =>
                    Log.Error(ex, "Error while getting scene info for {0}", Item.FilePath))
                .WhenDone(sceneInfo =>
                {
                    // Clearing the source marks that no request is pending, so a later
                    // CancelGetSceneInfo does not cancel one that has finished.
                    mGetSceneInfoCancellation = null;

                    // Item is read at completion time, not captured when the request started.
                    ShowProperties(Item, sceneInfo.Value);
                });
        }

        protected override void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnFileDescriptionPropertyChanged(sender, e);

            //show new properties
            ShowItemProperties();
        }

        void ResetProperties()
        {
            // The eight labels are in the same order that ShowProperties writes them, so each line
            // keeps its position between the empty and loaded states.
            mProperties.Clear();
            mProperties.Add("3ds Max version: ");
            mProperties.Add("Renderer: ");
            mProperties.Add("Number of faces: ");
            mProperties.Add("Number of vertices: ");
            mProperties.Add("Number of objects: ");
            mProperties.Add("Number of shapes: ");
            mProperties.Add("Number of lights: ");
            mProperties.Add("Number of cameras: ");
        }

        void ShowProperties(IBaseItem item, ISceneInfo sceneInfo)
        {
            // Version and renderer come from the file's format data; the counts below come from
            // the scene info.
            var maxFileFormatData = item.FileFormatData as MaxFileFormatData;
            mProperties.Clear();
            mProperties.Add("3ds Max version: " + maxFileFormatData.MaxVersion);
            mProperties.Add("Renderer: " + maxFileFormatData.Renderer.Name);
            // A count the scene lacks leaves the label with an empty value. For example, HasFaces
            // true with FacesCount 1200 gives "Number of faces: 1200", while HasFaces false gives
            // "Number of faces: ".
            mProperties.Add("Number of faces: " + (sceneInfo.HasFaces ? sceneInfo.FacesCount.ToString() : string.Empty));
            mProperties.Add("Number of vertices: " + (sceneInfo.HasVertices ? sceneInfo.VerticesCount.ToString() : string.Empty));
            mProperties.Add("Number of objects: " + (sceneInfo.HasObjects ? sceneInfo.ObjectsCount.ToString() : string.Empty));
            mProperties.Add("Number of shapes: " + (sceneInfo.HasShapes ? sceneInfo.ShapesCount.ToString() : string.Empty));
            mProperties.Add("Number of lights: " + (sceneInfo.HasLights ? sceneInfo.LightsCount.ToString() : string.Empty));
            mProperties.Add("Number of cameras: " + (sceneInfo.HasCameras ? sceneInfo.CamerasCount.ToString() : string.Empty));
        }

        void CancelGetSceneInfo()
        { 
            // The null check makes repeated calls harmless.
            if (mGetSceneInfoCancellation != null)
            {
                mGetSceneInfoCancellation.Cancel();
                mGetSceneInfoCancellation = null;
            }
        }
        #endregion
    }
}
