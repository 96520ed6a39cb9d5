/*
 * Holds the state of a scene built from an SBSAR material: its rendering preset, the parameter set
 * and the material inputs, all set once in the constructor and exposed through properties with
 * private setters.
 */
using System.Collections.Generic;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    internal class SBSARSceneState : ISceneState
    {
        public ModelRenderingPreset Preset { get; private set; }

        public IEnumerable<SBSMaterialInputMetadata> Inputs { get; private set; }

        public IParameterSet ParameterSet { get; private set; }

        public SBSARSceneState(ModelRenderingPreset preset, IParameterSet parameterSet, IEnumerable<SBSMaterialInputMetadata> inputs)
        {
            Preset = preset;
            ParameterSet = parameterSet;
            Inputs = inputs;
        }
    }
}
