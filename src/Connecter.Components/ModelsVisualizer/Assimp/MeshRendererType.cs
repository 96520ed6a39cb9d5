/*
 * Separates geometry renderers from animation renderers; Geometry is the default.
 */
namespace Connecter.Components.ModelsVisualizer.Assimp
{                                        
    internal enum MeshRendererType
    {
        Geometry,
        Animation
    }
}
