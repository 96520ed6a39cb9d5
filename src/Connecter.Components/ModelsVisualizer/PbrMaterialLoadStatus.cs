/*
 * Outcome of loading a PBR material; Successful is 0, the default.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal enum PbrMaterialLoadStatus
    {
        Successful,
        MissingMaps,
        NotFound
    }
}
