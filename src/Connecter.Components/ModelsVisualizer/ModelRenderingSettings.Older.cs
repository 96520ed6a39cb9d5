/*
 * Holds the viewer's rendering options as an object that raises property-change notifications.
 * Every setter except PresetsSetting and Parameters returns early when the value is unchanged;
 * those two always store the value and raise PropertyChanged. CameraFOV, the three colors,
 * ShadingMode and FlipYZAxes raise PropertyChanging before the write and PropertyChanged after it.
 * The two Supports flags and Preset raise only PropertyChanged.
 */
using System.Windows.Media;
using sybelio.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{
  internal class ModelRenderingSettings : NotifyingPropertyChangeObject, IModelRenderingSettings
  {
    /// <summary>
    /// Backs SupportsShadingModes; both support flags start as false.
    /// </summary>
    private bool mCanChangeShadingModes;
    private bool mSupportsAmbientColor;
    private float mCameraFOV;
    private Color mWireframeColor;
    private Color mBackgroundColor;
    private Color mAmbientColor;
    private ShadingMode mShadingMode;
    private bool mFlipYZAxes;
    private PresetsSetting mPresetsSetting;
    private ModelRenderingPreset mPreset;
    private IParameterSet mParameters;

    public bool SupportsShadingModes
    {
      get
      {
        return mCanChangeShadingModes;
      }
      set
      {
        if (mCanChangeShadingModes == value)
        {
          return;
        }

        mCanChangeShadingModes = value;
        OnPropertyChanged(nameof(SupportsShadingModes));
      }
    }

    public bool SupportsAmbientColor
    {
      get
      {
        return mSupportsAmbientColor;
      }
      set
      {
        if (mSupportsAmbientColor == value)
        {
          return;
        }

        mSupportsAmbientColor = value;
        OnPropertyChanged(nameof(SupportsAmbientColor));
      }
    }

    public float CameraFOV
    {
      get
      {
        return mCameraFOV;
      }
      set
      {
        // This is an exact float comparison, so 45 and 45.0001 count as different and both notify.
        if (mCameraFOV == value)
        {
          return;
        }

        OnPropertyChanging(nameof(CameraFOV));
        mCameraFOV = value;
        OnPropertyChanged(nameof(CameraFOV));
      }
    }

    public Color WireframeColor
    {
      get
      {
        return mWireframeColor;
      }
      set
      {
        if (mWireframeColor.Equals(value))
        {
          return;
        }

        OnPropertyChanging(nameof(WireframeColor));
        mWireframeColor = value;
        OnPropertyChanged(nameof(WireframeColor));
      }
    }

    public Color BackgroundColor
    {
      get
      {
        return mBackgroundColor;
      }
      set
      {
        if (mBackgroundColor.Equals(value))
        {
          return;
        }

        OnPropertyChanging(nameof(BackgroundColor));
        mBackgroundColor = value;
        OnPropertyChanged(nameof(BackgroundColor));
      }
    }

    public Color AmbientColor
    {
      get
      {
        return mAmbientColor;
      }
      set
      {
        if (mAmbientColor.Equals(value))
        {
          return;
        }

        OnPropertyChanging(nameof(AmbientColor));
        mAmbientColor = value;
        OnPropertyChanged(nameof(AmbientColor));
      }
    }

    public ShadingMode ShadingMode
    {
      get
      {
        return mShadingMode;
      }
      set
      {
        if (mShadingMode == value)
        {
          return;
        }

        OnPropertyChanging(nameof(ShadingMode));
        mShadingMode = value;
        OnPropertyChanged(nameof(ShadingMode));
      }
    }

    public bool FlipYZAxes
    {
      get
      {
        return mFlipYZAxes;
      }
      set
      {
        if (mFlipYZAxes == value)
        {
          return;
        }

        OnPropertyChanging(nameof(FlipYZAxes));
        mFlipYZAxes = value;
        OnPropertyChanged(nameof(FlipYZAxes));
      }
    }

    public PresetsSetting PresetsSetting
    {
      get
      {
        return mPresetsSetting;
      }
      set
      {
        mPresetsSetting = value;
        OnPropertyChanged(nameof(PresetsSetting));
      }
    }

    public ModelRenderingPreset Preset
    {
      get
      {
        return mPreset;
      }
      set
      {
        // Static Equals handles null on either side and otherwise uses the preset's own equality.
        if (Equals(mPreset, value))
        {
          return;
        }

        mPreset = value;
        OnPropertyChanged(nameof(Preset));
      }
    }

    public IParameterSet Parameters
    {
      get
      {
        return mParameters;
      }
      set
      {
        mParameters = value;
        OnPropertyChanged(nameof(Parameters));
      }
    }

    public ModelRenderingSettings()
    {
      // Fields are written directly, so construction raises no events. The camera field of view
      // starts at 45, presets start as NotSupported and parameters as the empty set. FlipYZAxes
      // and both flags keep false, and Preset stays null.
      mBackgroundColor = DefaultModelRenderingSettings.BackgroundColor;
      mWireframeColor = DefaultModelRenderingSettings.WireframeColor;
      mAmbientColor = DefaultModelRenderingSettings.AmbientColor;
      mShadingMode = DefaultModelRenderingSettings.ShadingMode;
      mCameraFOV = 45f;
      mPresetsSetting = PresetsSetting.NotSupported;
      mParameters = ParameterSet.Empty;
    }
  }
}
