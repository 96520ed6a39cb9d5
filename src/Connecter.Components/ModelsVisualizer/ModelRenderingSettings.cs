/*
 * Builds the default rendering parameters: a camera field of view of 45, the default background
 * colour, no Y/Z axis flip and orbit camera mode. The scene parameter set starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
    class ModelRenderingSettings : IModelRenderingSettings
    {
        /// <summary>
        /// The interface members return the same ParameterSet instances as the public properties,
        /// exposed only as IParameterSet.
        /// </summary>
        IParameterSet IModelRenderingSettings.Parameters { get { return Parameters; } }
        public ParameterSet Parameters { get; private set; }

        IParameterSet IModelRenderingSettings.SceneParameters { get { return SceneParameters; } }
        public ParameterSet SceneParameters { get; private set; }

        public ModelRenderingSettings()
        {
            Parameters = new ParameterSet(
                new KeyValuePair<ParameterDescriptor, object>(
                    ModelRenderingSettingsParams.CameraFOVDescriptor, 45f),
                new KeyValuePair<ParameterDescriptor, object>(
                    ModelRenderingSettingsParams.BackgroundColorDescriptor, DefaultModelRenderingSettings.BackgroundColor),
                new KeyValuePair<ParameterDescriptor, object>(
                    ModelRenderingSettingsParams.FlipYZAxesDescriptor, false),
                new KeyValuePair<ParameterDescriptor, object>(
                    ModelRenderingSettingsParams.CameraModeDescriptor, CameraMode.Orbit));

            SceneParameters = 
                new ParameterSet();
        }
    }
}
