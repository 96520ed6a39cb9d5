/*
 * Human-readable property names for 3ds Max asset details: the version, the renderer, and counts
 * of faces, vertices, objects, shapes, lights and cameras.
 */
namespace Connecter
{
    public static class MaxAssetDisplayInfoProperties
    {
        public const string MaxVersion = "3ds Max version";
        public const string Renderer = "Renderer";
        public const string NumberOfFaces = "Number of faces";
        public const string NumberOfVertices = "Number of vertices";
        public const string NumberOfObjects = "Number of objects";
        public const string NumberOfShapes = "Number of shapes";
        public const string NumberOfLights = "Number of lights";
        public const string NumberOfCameras = "Number of cameras";
    }
}
