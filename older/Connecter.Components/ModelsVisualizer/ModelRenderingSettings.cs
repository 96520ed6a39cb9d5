/*
 * Holds the options the model viewer renders with: colors, field of view, shading mode, axis flip,
 * environment and preset choices. Each property raises a change notification so bound views can
 * follow edits. A setter returns early when the value is unchanged, except PresetsSetting. The
 * camera, color, shading and axis-flip setters also raise a changing notification before they
 * write. The constructor seeds the defaults through the public setters.
 */
using System;
using System.Windows.Media;
using sybelio.ComponentModel;

namespace Connecter.Model.ModelsVisualizer
{
    internal class ModelRenderingSettings : NotifyingPropertyChangeObject, IModelRenderingSettings
    {
        /// <summary>
        /// Backs SupportsShadingModes, despite the different field name.
        /// </summary>
        private bool mCanChangeShadingModes;
        private bool mSupportsAmbientColor;
        private bool mSupportsEnvironment;
        private float mCameraFOV;
        private Color mWireframeColor;
        private Color mBackgroundColor;
        private Color mAmbientColor;
        private ShadingMode mShadingMode;
        private bool mFlipYZAxes;

        public bool SupportsShadingModes
        {
            get { return mCanChangeShadingModes; }
            set
            {
                if (mCanChangeShadingModes == value) return;
                mCanChangeShadingModes = value;
                OnPropertyChanged("SupportsShadingModes");
            }
        }

        public bool SupportsAmbientColor
        {
            get { return mSupportsAmbientColor; }
            set
            {
                if (mSupportsAmbientColor == value) return;
                mSupportsAmbientColor = value;
                OnPropertyChanged("SupportsAmbientColor");
            }
        }
        public bool SupportsEnvironment
        {
            get { return mSupportsEnvironment; }
            set
            {
                if (mSupportsEnvironment == value) return;
                mSupportsEnvironment = value;
                OnPropertyChanged("SupportsEnvironment");
            }
        }

        public float CameraFOV
        {
            get { return mCameraFOV; }
            set
            {
                if (mCameraFOV == value) return;
                OnPropertyChanging("CameraFOV");
                mCameraFOV = value;
                OnPropertyChanged("CameraFOV");
            }
        }

        public Color WireframeColor
        {
            get { return mWireframeColor; }
            set
            {
                // Colors are compared with Equals, which checks every channel including alpha, so
                // assigning an identical color raises no events.
                if (mWireframeColor.Equals(value)) return;
                OnPropertyChanging("WireframeColor");
                mWireframeColor = value;
                OnPropertyChanged("WireframeColor");
            }
        }

        public Color BackgroundColor
        {
            get { return mBackgroundColor; }
            set
            {
                if (mBackgroundColor.Equals(value)) return;
                OnPropertyChanging("BackgroundColor");
                mBackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public Color AmbientColor
        {
            get { return mAmbientColor; }
            set
            {
                if (mAmbientColor.Equals(value)) return;
                OnPropertyChanging("AmbientColor");
                mAmbientColor = value;
                OnPropertyChanged("AmbientColor");
            }
        }

        public ShadingMode ShadingMode
        {
            get { return mShadingMode; }
            set
            {
                if (mShadingMode == value) return;
                OnPropertyChanging("ShadingMode");
                mShadingMode = value;
                OnPropertyChanged("ShadingMode");
            }
        }


        public bool FlipYZAxes
        {
            get { return mFlipYZAxes; }
            set
            {
                if (mFlipYZAxes == value) return;
                OnPropertyChanging("FlipYZAxes");
                mFlipYZAxes = value;
                OnPropertyChanged("FlipYZAxes");
            }
        }

        private PresetsSetting mPresetsSetting;
        public PresetsSetting PresetsSetting
        {
            get { return mPresetsSetting; }
            set
            {
                // There is no equality check here, so every assignment raises PropertyChanged,
                // even when the value is the same.
                mPresetsSetting = value; OnPropertyChanged("PresetsSetting");
            }
        }

        private ModelRenderingPreset mPreset;
        public ModelRenderingPreset Preset
        {
            get { return mPreset; }
            set
            {
                // The static Equals handles null on either side, so clearing an already null
                // preset is a no-op.
                if (Equals(mPreset, value)) return;
                mPreset = value; OnPropertyChanged("Preset");
            }
        }

        private float mEnvironmentRotation;
        public float EnvironmentRotation
        {
            get { return mEnvironmentRotation; }
            set {
                if (mEnvironmentRotation == value) return;
                mEnvironmentRotation = value; OnPropertyChanged("EnvironmentRotation"); 
            }
        }

        private bool mShowEnvironment;
        public bool ShowEnvironment
        {
            get { return mShowEnvironment; }
            set { 
                if (mShowEnvironment == value) return;
                mShowEnvironment = value; OnPropertyChanged("ShowEnvironment"); 
            }
        }

        public ModelRenderingSettings()
        {
            mEnvironmentRotation = 0f;
            BackgroundColor = DefaultModelRenderingSettings.BackgroundColor;
            WireframeColor = DefaultModelRenderingSettings.WireframeColor;
            AmbientColor = DefaultModelRenderingSettings.AmbientColor;
            ShadingMode = DefaultModelRenderingSettings.ShadingMode;
            CameraFOV = 45.0f;
            mPresetsSetting = PresetsSetting.NotSupported;
        }
    }
}
