/*
 * Bundles the inputs for opening the material builder: the material source, the PBR workflow, the
 * scene navigation state and the per-slot states. The constructor takes the navigation state
 * before the slot states. The slot sequence is stored as passed, without being enumerated.
 */
using Connecter.Components.ModelsVisualizer;
using System.Collections.Generic;

namespace Connecter.Components.MaterialBuilder
{
    public class OpenMaterialBuilderParams
    {
        public MaterialSource MaterialSource { get; private set; }
        public PbrWorkflowType WorkflowType { get; private set; }
        public IEnumerable<MaterialBuilderTextureSlotState> TextureSlotStates { get; private set; }
        public SceneNavigationState SceneNavigationState { get; private set; }

        public OpenMaterialBuilderParams(MaterialSource materialSource, PbrWorkflowType workflowType, SceneNavigationState sceneNavigationState, IEnumerable<MaterialBuilderTextureSlotState> textureSlotStates)
        {
            MaterialSource = materialSource;
            WorkflowType = workflowType;
            TextureSlotStates = textureSlotStates;
            SceneNavigationState = sceneNavigationState;
        }
    }
}
