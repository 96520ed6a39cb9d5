/*
 * Persists the models viewer's settings in a plugin settings store keyed by ushort values, and
 * connects rendering settings and parameter sets to that store. The constructor initializes the
 * store under the "ModelsVisualizer" section, so properties and load or save calls can use it
 * straight away. Rendering settings are saved key by key and loaded only for keys that exist.
 * Parameter sets are stored as DataSets per Guid through a helper provider that shares the same
 * store. The class also tracks the parameter sets of live renderers per Guid, syncs a newly
 * registered set with one already active, and relays value changes through ParameterSetChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Extensibility;
using sybelio.Diagnostics;

namespace Connecter.Components.ModelsVisualizer
{
  /// <summary>
  /// NonShared means every import gets its own instance, with its own table of active sets and its
  /// own event subscribers, over the injected store.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [Export(typeof(IModelVisualizerSettingsProvider))]
  internal class ModelVisualizerSettingsProvider : IModelVisualizerSettingsProvider
  {
    private readonly IPluginSettingsProvider mSettingsProvider;
    private readonly ParameterSetSettingsProvider mParameterSetSettingsProvider;
    private bool mIsInitialized;

    /// <summary>
    /// Stored values of these keys are read and written through ModelVisualizerSettingsKeys.
    /// </summary>
    private enum SettingsKeys : ushort
    {
      AssimpVisualizerVersionKey = ModelVisualizerSettingsKeys.AssimpVisualizerVersion,
      ShowNavigationInfoValueKey = ModelVisualizerSettingsKeys.ShowNavigationInfoPanel,
      CameraFovKey = ModelVisualizerSettingsKeys.CameraFOV,
      WireframeColorKey = ModelVisualizerSettingsKeys.WireframeColor,
      BackgroundColorKey = ModelVisualizerSettingsKeys.BackgroundColor,
      AmbientColorKey = ModelVisualizerSettingsKeys.AmbientColor,
      ShadingModeKey = ModelVisualizerSettingsKeys.ShadingMode,
      FlipYZAxesKey = ModelVisualizerSettingsKeys.FlipYZAxes,
      SubstanceVisualizerVersionKey = ModelVisualizerSettingsKeys.SubstanceVisualizerVersion,
      HdrLoadModeKey = ModelVisualizerSettingsKeys.HdrLoadMode,
      EnvironmentLightingModeKey = ModelVisualizerSettingsKeys.EnvironmentLightingMode
    }

    /// <summary>
    /// The parameter sets of the renderers now showing, per parameter-set Guid. A set registered
    /// while another of its Guid is active takes that one's values.
    /// </summary>
    private readonly Dictionary<Guid, List<IParameterSet>> mActiveParamSets = new Dictionary<Guid, List<IParameterSet>>();

    public event EventHandler HdrLoadModeChanged;

    public event ParameterSetChangedEventHandler ParameterSetChanged;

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



    /// <summary>
    /// Stored as the enum name; setting another value raises HdrLoadModeChanged.
    /// </summary>
    public HdrLoadMode HdrLoadMode
    {
      get
      {
        return mSettingsProvider.TryGetEnumValue<HdrLoadMode>((ushort)SettingsKeys.HdrLoadModeKey);
      }
      set
      {
        // The current value is read back from the store first, so writing the same mode raises no
        // event.
        if (HdrLoadMode == value)
        {
          return;
        }
        mSettingsProvider.SetStringValue((ushort)SettingsKeys.HdrLoadModeKey, value.ToString());
        HdrLoadModeChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public EnvironmentLightingMode EnvironmentLightingMode
    {
      get
      {
        return mSettingsProvider.TryGetEnumValue<EnvironmentLightingMode>((ushort)SettingsKeys.EnvironmentLightingModeKey);
      }
      set
      {
        // Written every time and raises no event, unlike HdrLoadMode.
        mSettingsProvider.SetStringValue((ushort)SettingsKeys.EnvironmentLightingModeKey, value.ToString());
      }
    }

    /// <summary>
    /// The settings store is initialized here, since the provider's contract has no Initialize
    /// call for its users.
    /// </summary>
    [ImportingConstructor]
    public ModelVisualizerSettingsProvider(IPluginSettingsProvider settingsProvider)
    {
      mSettingsProvider = settingsProvider;
      mParameterSetSettingsProvider = new ParameterSetSettingsProvider(mSettingsProvider);
      Initialize();
    }

    public void Initialize()
    {
      if (mIsInitialized)
      {
        return;
      }

      try
      {
        mSettingsProvider.Initialize("ModelsVisualizer");

        // Stores "shown" as the panel default only when no value exists yet, so a stored false is
        // left untouched.
        if (!mSettingsProvider.Exists((ushort)SettingsKeys.ShowNavigationInfoValueKey))
        {
          mSettingsProvider.SetBoolValue((ushort)SettingsKeys.ShowNavigationInfoValueKey, true);
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, "Error while initializing settings");
      }
      // This is set even when initialization threw, so this instance logs a failure once and does
      // not retry it.
      mIsInitialized = true;
    }

    public void SaveRenderingSettings(IModelRenderingSettings renderingSettings)
    {
      try
      {
        // A single try covers all six writes, so a failure stops the ones after it. Order: field
        // of view, the three colors, shading mode by name, then the flip flag.
        mSettingsProvider.SetDoubleValue((ushort)SettingsKeys.CameraFovKey, renderingSettings.CameraFOV());
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.WireframeColorKey, renderingSettings.WireframeColor());
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.BackgroundColorKey, renderingSettings.BackgroundColor());
        mSettingsProvider.SetColorValue((ushort)SettingsKeys.AmbientColorKey, renderingSettings.AmbientColor());
        mSettingsProvider.SetStringValue((ushort)SettingsKeys.ShadingModeKey, renderingSettings.ShadingMode().ToString());
        mSettingsProvider.SetBoolValue((ushort)SettingsKeys.FlipYZAxesKey, renderingSettings.FlipYZAxes());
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
        // Each key is read only if it exists, so missing keys keep their current values. Colors
        // and shading mode each have their own try, so a bad stored value is logged and later keys
        // still load. A failure on the field of view or the flip flag falls to the outer catch and
        // ends the whole load.
        if (mSettingsProvider.Exists((ushort)SettingsKeys.CameraFovKey))
        {
          var res = mSettingsProvider.GetFloatValue((ushort)SettingsKeys.CameraFovKey);
          renderingSettings.SetCameraFOV(res);
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.WireframeColorKey))
        {
          try
          {
            var res = mSettingsProvider.TryGetColorValue((ushort)SettingsKeys.WireframeColorKey).Value;
            renderingSettings.SetWireframeColor(res);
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
            renderingSettings.SetBackgroundColor(res);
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
            renderingSettings.SetAmbientColor(res);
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
            renderingSettings.SetShadingMode(res);
          }
          catch (Exception exc)
          {
            Log.Error(exc, "Error while loading ShadingMode from settings");
          }
        }
        if (mSettingsProvider.Exists((ushort)SettingsKeys.FlipYZAxesKey))
        {
          var flipValue = mSettingsProvider.TryGetBoolValue((ushort)SettingsKeys.FlipYZAxesKey);
          renderingSettings.SetFlipYZAxes(flipValue);
        }
      }
      catch (Exception exc)
      {
        Log.Error(exc, "Error while loading rendering settings");
      }
    }

    public bool ExistParameterSet(Guid guid)
    {
      // Existence is tested by loading the whole stored set and checking it for null.
      return mParameterSetSettingsProvider.GetParameterSet(guid) != null;
    }

    public DataSet GetParameterSet(Guid guid)
    {
      return mParameterSetSettingsProvider.GetParameterSet(guid);
    }

    public void SaveParameterSet(Guid guid, DataSet parameterSet)
    {
      mParameterSetSettingsProvider.SaveParameterSet(guid, parameterSet);
    }

    public void LoadRenderingSettings(Guid paramSetGuid, IModelRenderingSettings renderingSettings)
    {
      // The result of LoadSettingsInParamSet is dropped, so when nothing is stored the parameters
      // stay unchanged and the caller is not told.
      LoadSettingsInParamSet(paramSetGuid, renderingSettings.Parameters);
    }

    public void SaveRenderingSettings(Guid paramSetGuid, IModelRenderingSettings renderingSettings)
    {
      SaveParameterSet(paramSetGuid, renderingSettings.Parameters);
    }

    /// <summary>
    /// False when nothing is stored for the Guid; the parameter set is then left as it is.
    /// </summary>
    public bool LoadSettingsInParamSet(Guid paramSetGuid, IParameterSet parameterSet)
    {
      var dataSet = GetParameterSet(paramSetGuid);
      if (dataSet == null)
      {
        return false;
      }
      parameterSet.UpdateFromDataSet(dataSet);
      return true;
    }

    /// <summary>
    /// Only persistable parameters are stored.
    /// </summary>
    public void SaveParameterSet(Guid paramSetGuid, IParameterSet parameterSetWithData)
    {
      SaveParameterSet(paramSetGuid, parameterSetWithData.ToDataSet(true));
    }

    /// <summary>
    /// Tells the other renderers of the same Guid (through ParameterSetChanged) that a value of
    /// their rendering settings changed.
    /// </summary>
    public void OnRenderingSettingsParamValueChanged(Guid paramSetGuid, ParamValueChangedEventArgs paramValueChangedEventArgs)
    {
      ParameterSetChanged?.Invoke(this, new ParameterSetChangedEventArgs(paramSetGuid, paramValueChangedEventArgs));
    }

    public void RegisterOrSyncActiveParamSet(Guid paramSetGuid, IParameterSet parameterSet)
    {
      // Every change to the table, and the SyncWith call, happens under this lock, so two
      // renderers registering at once each see a consistent list.
      lock (mActiveParamSets)
      {
        List<IParameterSet> activeSets;
        if (!mActiveParamSets.TryGetValue(paramSetGuid, out activeSets))
        {
          activeSets = new List<IParameterSet>();
          mActiveParamSets.Add(paramSetGuid, activeSets);
        }
        // Example: A registers alone and is only added. B then syncs from A and is added.
        // Registering B again syncs it from A once more but adds no duplicate. A set that is alone
        // under its Guid is never synced.
        var activeSet = activeSets.FirstOrDefault(s => s != parameterSet);
        if (activeSet != null)
        {
          parameterSet.SyncWith(activeSet);
        }
        if (!activeSets.Contains(parameterSet))
        {
          activeSets.Add(parameterSet);
        }
      }
    }

    public void UnregisterActiveParamSet(Guid paramSetGuid, IParameterSet parameterSet)
    {
      lock (mActiveParamSets)
      {
        List<IParameterSet> activeSets;
        if (mActiveParamSets.TryGetValue(paramSetGuid, out activeSets))
        {
          activeSets.Remove(parameterSet);
          // Removing the empty list means the next set registered for this Guid is not synced with
          // anything. An unknown Guid, or a set not in the list, changes nothing.
          if (activeSets.Count == 0)
          {
            mActiveParamSets.Remove(paramSetGuid);
          }
        }
      }
    }
  }
}
