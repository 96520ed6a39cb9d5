/*
 * Why a workflow changed: while loading a material, or on a client's request.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public enum WorkflowChangeReason
    {
        LoadingMaterial,
        RequestedByClient
    }
}
