/*
 * Rendering settings for a model viewer, observable through both changing and changed property
 * notifications.
 */
using Connecter.Components.ModelsVisualizer;
using System.ComponentModel;
using System.Windows.Media;


namespace Connecter.Model
{
  public interface IModelRenderingSettings : INotifyPropertyChanged, INotifyPropertyChanging
  {
    /// <summary>
    /// These capability flags are get-only; the matching settings below, such as ShadingMode and
    /// AmbientColor, are still declared settable.
    /// </summary>
    bool SupportsShadingModes { get; }

    bool SupportsAmbientColor { get; }

    bool SupportsEnvironment { get; }

    PresetsSetting PresetsSetting { get; }

    float CameraFOV { get; set; }

    Color WireframeColor { get; set; }

    Color BackgroundColor { get; set; }

    Color AmbientColor { get; set; }

    ShadingMode ShadingMode { get; set; }

    /// <summary>
    /// Unlike ShowEnvironment, EnvironmentRotation has no setter in this interface.
    /// </summary>
    float EnvironmentRotation { get; }

    bool ShowEnvironment { get; set; }

    bool FlipYZAxes { get; set; }

    ModelRenderingPreset Preset { get; set; }
  }
}
