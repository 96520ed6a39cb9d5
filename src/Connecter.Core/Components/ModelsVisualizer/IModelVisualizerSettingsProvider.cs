/*
 * Contract for the model visualizer's stored settings: renderer version numbers, panel visibility,
 * HDR and environment lighting modes, and rendering settings kept per parameter-set Guid. The Load
 * and Save methods move values between storage and an IModelRenderingSettings or IParameterSet
 * under the same Guid. HdrLoadModeChanged and ParameterSetChanged notify listeners of changes.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System;

    public interface IModelVisualizerSettingsProvider
    {
        int AssimpVisualizerVersion { get; set; }

        int SubstanceVisualizerVersion { get; set; }

        bool ShowNavigationInfoPanel { get; set; }

        HdrLoadMode HdrLoadMode { get; set; }

        EnvironmentLightingMode EnvironmentLightingMode { get; set; }

        event EventHandler HdrLoadModeChanged;

        event ParameterSetChangedEventHandler ParameterSetChanged;

        void LoadRenderingSettings(Guid paramSetGuid, IModelRenderingSettings renderingSettings);

        void SaveRenderingSettings(Guid paramSetGuid, IModelRenderingSettings renderingSettings);

        bool LoadSettingsInParamSet(Guid paramSetGuid, IParameterSet parameterSet);

        void SaveParameterSet(Guid paramSetGuid, IParameterSet parameterSetWithData);

        void OnRenderingSettingsParamValueChanged(Guid paramSetGuid, ParamValueChangedEventArgs paramValueChangedEventArgs);

        void RegisterOrSyncActiveParamSet(Guid paramSetGuid, IParameterSet parameterSet);

        void UnregisterActiveParamSet(Guid paramSetGuid, IParameterSet parameterSet);
    }
}
