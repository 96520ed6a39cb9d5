/*
 * Declares read-only scene statistics: a presence flag and a count each for cameras, faces,
 * lights, objects, shapes and vertices.
 */
namespace Connecter.Model
{
    public interface ISceneInfo
    {
        bool HasCameras { get; }

        bool HasFaces { get; }

        bool HasLights { get; }

        bool HasObjects { get; }

        bool HasShapes { get; }

        bool HasVertices { get; }

        int CamerasCount { get; }

        int FacesCount { get; }

        int LightsCount { get; }

        int ObjectsCount { get; }

        int ShapesCount { get; }

        int VerticesCount { get; }
    }
}
