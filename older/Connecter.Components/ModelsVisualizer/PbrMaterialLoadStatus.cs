/*
 * Lists the outcomes of loading a PBR material: success, missing maps, or not found.
 */
namespace Connecter.Model.ModelsVisualizer
{
    enum PbrMaterialLoadStatus
    {
        Successful,
        MissingMaps,
        NotFound
    }
}
