/*
 * Holds the options for loading a scene, a material source and a PBR workflow, defaulting to no
 * source and the metallic-roughness workflow.
 */
using Connecter.Components.ModelsVisualizer;

namespace Connecter.ViewModels.MaterialBuilder
{
    class LoadSceneParams
    {
        public MaterialSource MaterialSource { get; set; }

        public PbrWorkflowType WorkflowType { get; set; }

        public LoadSceneParams()
        {
            WorkflowType = PbrWorkflowType.MetallicRoughness;
            MaterialSource = MaterialSource.None;
        }
    }
}
