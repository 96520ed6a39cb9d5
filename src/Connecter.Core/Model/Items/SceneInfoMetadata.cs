/*
 * Detached, settable copy of scene statistics that implements ISceneInfo. FromSceneInfo copies all
 * six flags and six counts from any ISceneInfo, so the copy does not follow later changes to its
 * source. The Has flags and the counts are independent properties, and nothing here ties HasFaces
 * to FacesCount.
 */
namespace Connecter.Model.Items
{
    public class SceneInfoMetadata : ISceneInfo
    {
        #region Public Methods

        public static SceneInfoMetadata FromSceneInfo(ISceneInfo sceneInfo)
        {
            // sceneInfo must not be null. A new ISceneInfo member needs both a property below and
            // a line in this initializer, or the copy leaves it at its default.
            return new SceneInfoMetadata
            {
                HasCameras = sceneInfo.HasCameras,
                HasFaces = sceneInfo.HasFaces,
                HasLights = sceneInfo.HasLights,
                CamerasCount = sceneInfo.CamerasCount,
                FacesCount = sceneInfo.FacesCount,
                HasObjects = sceneInfo.HasObjects,
                HasShapes = sceneInfo.HasShapes,
                HasVertices = sceneInfo.HasVertices,
                LightsCount = sceneInfo.LightsCount,
                ObjectsCount = sceneInfo.ObjectsCount,
                ShapesCount = sceneInfo.ShapesCount,
                VerticesCount = sceneInfo.VerticesCount
            };
        }

        #endregion

        #region Public Properties

        public bool HasCameras { get; set; }

        public bool HasFaces { get; set; }

        public bool HasLights { get; set; }

        public bool HasObjects { get; set; }

        public bool HasShapes { get; set; }

        public bool HasVertices { get; set; }

        public int CamerasCount { get; set; }

        public int FacesCount { get; set; }

        public int LightsCount { get; set; }

        public int ObjectsCount { get; set; }

        public int ShapesCount { get; set; }

        public int VerticesCount { get; set; }

        #endregion
    }
}
