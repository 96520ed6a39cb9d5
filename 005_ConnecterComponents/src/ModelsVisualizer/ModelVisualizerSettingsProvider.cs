using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using sybelio.Diagnostics;

namespace Connecter.Components.ModelsVisualizer
{
  /// <summary>
  /// NonShared means each import gets its own instance, so mIsInitialized applies to a single
  /// instance only.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [Export(typeof(IModelVisualizerSettingsProvider))]
  internal class ModelVisualizerSettingsProvider : IModelVisualizerSettingsProvider
  {
    private readonly IPluginSettingsProvider mSettingsProvider;
    private readonly ParameterSetSettingsProvider mParameterSetSettingsProvider;
    private bool mIsInitialized;

    public int AssimpVisualizerVersion
    {
      get
      {
        return mSettingsProvider.TryGetIntValue((ushort)SettingsKeys.AssimpVisualizerVersionKey);
      }
      set
      {
        mSettingsProvider.SetIntValue((ushort)SettingsKeys.AssimpVisualizerVersionKey, value);
      }
    }

    public int SubstanceVisualizerVersion
    {
      get
      {
        return mSettingsProvider.TryGetIntValue((ushort)SettingsKeys.SubstanceVisualizerVersionKey);
      }
      set
      {
        mSettingsProvider.SetIntValue((ushort)SettingsKeys.SubstanceVisualizerVersionKey, value);
      }
    }

    public bool ShowNavigationInfoPanel
    {
      get
      {
        return mSettingsProvider.TryGetBoolValue((ushort)SettingsKeys.ShowNavigationInfoValueKey);
      }
      set
      {
        mSettingsProvider.SetBoolValue((ushort)SettingsKeys.ShowNavigationInfoValueKey, value);
      }
    }



    [ImportingConstructor]
    public ModelVisualizerSettingsProvider(IPluginSettingsProvider settingsProvider)
    {
      mSettingsProvider = settingsProvider;
      mParameterSetSettingsProvider = new ParameterSetSettingsProvider(mSettingsProvider);
    }

    public void Initialize()
    {
      // Repeated calls do nothing, even if the first attempt failed.
      if (mIsInitialized)
      {
        return;
      }

      try
      {
        // The settings store must be initialized under this name before any value is read or
        // written.
        mSettingsProvider.Initialize("ModelsVisualizer");

        // The navigation info panel is shown by default the first time the settings are created.
        if (!mSettingsProvider.Exists((ushort)SettingsKeys.ShowNavigationInfoValueKey))
        {
          mSettingsProvider.SetBoolValue((ushort)SettingsKeys.ShowNavigationInfoValueKey, true);
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, "Error while initializing settings");
      }
      // The provider is marked initialized even after a failure, so Initialize is never retried.
      mIsInitialized = true;
    }

    public void SaveRenderingSettings(IModelRenderingSettings renderingSettings)
    {
      // If one write fails, the writes after it are skipped and the error is only logged.
      try
      {
        mSettingsProvider.SetDoubleValue((ushort)SettingsKeys.CameraFovKey, renderingSettings.CameraFOV);
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.WireframeColorKey, renderingSettings.WireframeColor);
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.BackgroundColorKey, renderingSettings.BackgroundColor);
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.AmbientColorKey, renderingSettings.AmbientColor);
        // The shading mode is stored as its enum name so that TryGetEnumValue can parse it back on
        // load.
        mSettingsProvider.SetStringValue((ushort)SettingsKeys.ShadingModeKey, renderingSettings.ShadingMode.ToString());
        mSettingsProvider.SetBoolValue((ushort)SettingsKeys.FlipYZAxesKey, renderingSettings.FlipYZAxes);
      }
      catch (Exception exc)
      {
        Log.Error(exc, "Error while saving rendering settings");
      }
    }

    public void LoadRenderingSettings(IModelRenderingSettings renderingSettings)
    {
      try
      {
        // Keys that are not present leave the current value in renderingSettings unchanged.
        if (mSettingsProvider.Exists((ushort)SettingsKeys.CameraFovKey))
        {
          // The field of view is saved as a double and read back as a float.
          var res = mSettingsProvider.GetFloatValue((ushort)SettingsKeys.CameraFovKey);
          renderingSettings.CameraFOV = res;
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.WireframeColorKey))
        {
          // Each color has its own try block, so one bad value does not stop the other settings
          // from loading.
          try
          {
            // If TryGetColorValue returns null, .Value throws; the error is logged and the color
            // keeps its current value.
            var res = mSettingsProvider.TryGetColorValue((ushort)SettingsKeys.WireframeColorKey).Value;
            renderingSettings.WireframeColor = res;
          }
          catch (Exception exc)
          {
            Log.Error(exc, "Error while loading WireframeColor from settings");
          }
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.BackgroundColorKey))
        {
          try
          {
            var res = mSettingsProvider.TryGetColorValue((ushort)SettingsKeys.BackgroundColorKey).Value;
            renderingSettings.BackgroundColor = res;
          }
          catch (Exception exc)
          {
            Log.Error(exc, "Error while loading BackgroundColor from settings");
          }
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.AmbientColorKey))
        {
          try
          {
            var res = mSettingsProvider.TryGetColorValue((ushort)SettingsKeys.AmbientColorKey).Value;
            renderingSettings.AmbientColor = res;
          }
          catch (Exception exc)
          {
            Log.Error(exc, "Error while loading AmbientColor from settings");
          }
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.ShadingModeKey))
        {
          try
          {
            var res = mSettingsProvider.TryGetEnumValue<ShadingMode>((ushort)SettingsKeys.ShadingModeKey);
            renderingSettings.ShadingMode = res;
          }
          catch (Exception exc)
          {
            Log.Error(exc, "Error while loading ShadingMode from settings");
          }
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.FlipYZAxesKey))
        {
          var flipValue = mSettingsProvider.TryGetBoolValue((ushort)SettingsKeys.FlipYZAxesKey);
          renderingSettings.FlipYZAxes = flipValue;
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, "Error while loading rendering settings");
      }
    }

    public bool ExistParameterSet(Guid guid)
    {
      return mParameterSetSettingsProvider.ExistParameterSet(guid);
    }

    public DataSet GetParameterSet(Guid guid)
    {
      return mParameterSetSettingsProvider.GetParameterSet(guid);
    }

    public void SaveParameterSet(Guid guid, DataSet parameterSet)
    {
      mParameterSetSettingsProvider.SaveParameterSet(guid, parameterSet);
    }
  }
}
