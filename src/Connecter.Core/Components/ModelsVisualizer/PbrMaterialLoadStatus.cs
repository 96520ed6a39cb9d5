/*
 * Outcome of loading a PBR material; Successful is the default value 0.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum PbrMaterialLoadStatus
    {
        Successful,
        MissingMaps,
        MaterialNotFound,
        WorkflowNotRecognized,
        UnexpectedError
    }
}
