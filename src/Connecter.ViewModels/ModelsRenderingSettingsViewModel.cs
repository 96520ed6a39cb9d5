using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Connecter.Components.ModelsVisualizer;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    ///   Represents the view model for the models rendering settings tab page in the options window.
    /// </summary>
    internal class ModelsRenderingSettingsViewModel : BaseViewModel
    {
        #region Fields

        private readonly IModelVisualizer mModelVisualizer;
        private readonly IModelRenderingSettings mModelRenderingSettings;
        private readonly ObservableCollectionEx<string> mShadingModes;
        private readonly ListCollectionView mShadingModesCollectionView;
        private readonly ObservableCollectionEx<string> mPresets;
        private readonly ListCollectionView mPresetsCollectionView;
        private readonly ObservableCollectionEx<CameraModeViewModel> mCameraModes;
        private readonly ListCollectionView mCameraModesCollectionView;
        private readonly EventCascadeGuard mCurrentPresetGuard = new EventCascadeGuard();

        private readonly ObservableCollectionEx<ParamViewModelBase> mParameters;
        private readonly ListCollectionView mParametersCollectionView;

        #endregion //Fields

        #region Construction

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ModelsRenderingSettingsViewModel" /> class.
        /// </summary>
        /// <param name = "modelVisualizer">The models visualizer component</param>
        /// <param name = "modelRenderingSettings">The models visualizer component rendering related settings</param>
        public ModelsRenderingSettingsViewModel(IModelVisualizer modelVisualizer,
                                                IModelRenderingSettings modelRenderingSettings)
        {
            mModelRenderingSettings = modelRenderingSettings;

            // The handler is attached before the preset, shading and camera lists exist, so a
            // PropertyChanged raised during the rest of construction would reach null fields.
            mModelRenderingSettings.PropertyChanged += OnModelRenderingSettingsPropertyChangedEventHandler;

            mModelVisualizer = modelVisualizer;

            var modes = Enum.GetNames(typeof(ShadingMode));

            // Set preset list.
            mPresets = new ObservableCollectionEx<string>();
            mPresetsCollectionView = new ListCollectionView(mPresets);

            foreach (var preset in modelRenderingSettings.PresetsSetting.Presets)
                mPresets.Add(preset.Name);

            // Selecting the stored preset before CurrentChanged is attached keeps the initial
            // selection from being written back to the settings.
            if (modelRenderingSettings.Preset != null) mPresetsCollectionView.MoveCurrentTo(modelRenderingSettings.Preset.Name);

            // From here on, a user selection is pushed to the settings through the preset guard;
            // settings changes come back through
            // OnModelRenderingSettingsPropertyChangedEventHandler.
            mPresetsCollectionView.CurrentChanged += OnPresetsCollectionViewCurrentChangedEventHandler;

            // Set shading modes.
            mShadingModes = new ObservableCollectionEx<string>(modes);
            mShadingModesCollectionView = new ListCollectionView(mShadingModes);
            // The stored shading mode is selected before CurrentChanged is attached, so the
            // initial selection is not written back to the settings.
            mShadingModesCollectionView.MoveCurrentTo(modelRenderingSettings.ShadingMode.ToString());
            mShadingModesCollectionView.CurrentChanged += OnShadingModesCurrentChangedEventHandler;

            var cameraModes = modelVisualizer.CameraModes.Select(c => new CameraModeViewModel(c)).ToArray();
            mCameraModes = new ObservableCollectionEx<CameraModeViewModel>(cameraModes);
            mCameraModesCollectionView = new ListCollectionView(mCameraModes);

            // Only the first active camera mode is selected; if none is active the view keeps its
            // default position.
            var activeMode = mCameraModes.FirstOrDefault(c => c.Mode.IsActive);
            if (activeMode != null)
                mCameraModesCollectionView.MoveCurrentToPosition(mCameraModesCollectionView.IndexOf(activeMode));

            // Attached after the initial selection so that opening the page does not call
            // ActivateCameraMode again for the mode that is already active.
            mCameraModesCollectionView.CurrentChanged += OnCameraModesCurrentItemChangedEventHandler;

            mParameters = new ObservableCollectionEx<ParamViewModelBase>();
            mParametersCollectionView = new ListCollectionView(mParameters);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            mModelRenderingSettings.PropertyChanged -= OnModelRenderingSettingsPropertyChangedEventHandler;

            // Parameter view models are owned by this page and are disposed with it.
            foreach (var parameter in mParameters)
            {
                parameter.Dispose();
            }
        }

        #endregion //Construction

        #region Methods

        /// <summary>
        /// Runs when the user picks a preset; a null current item (list cleared or moved off the
        /// end) is ignored so the stored preset is left unchanged.
        /// </summary>
        private void OnPresetsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
        {
            if (mPresetsCollectionView.CurrentItem == null)
                return;

            // ActivateFor marks the guard while the settings are updated, so the Preset change
            // notification that follows is not fed back into the collection view.
            mCurrentPresetGuard.ActivateFor(() =>
            {
                var presetName = (string) mPresetsCollectionView.CurrentItem;

                // Matches by name; if no preset has that name, Preset is set to null.
                mModelRenderingSettings.Preset =
                    mModelRenderingSettings.PresetsSetting.Presets.FirstOrDefault(p => p.Name == presetName);
            });
        }

        /// <summary>
        /// The current item is always one of the ShadingMode names, since the list is filled from
        /// Enum.GetNames, so Enum.Parse does not fail for it.
        /// </summary>
        private void OnShadingModesCurrentChangedEventHandler(object sender, EventArgs e)
        {
            mModelRenderingSettings.ShadingMode =
                (ShadingMode) Enum.Parse(typeof (ShadingMode), (string) mShadingModesCollectionView.CurrentItem);
        }

        private void OnCameraModesCurrentItemChangedEventHandler(object sender, EventArgs e)
        {
            // Ignores a null current item, for example when the selection moves before the first
            // or past the last mode.
            if (!(mCameraModesCollectionView.CurrentItem is CameraModeViewModel cameraMode)) return;
            mModelVisualizer.ActivateCameraMode(cameraMode.Mode);
        }

        /// <summary>
        /// Keeps the page in step with settings changed elsewhere; names not handled below are
        /// forwarded unchanged, so bound properties of the same name refresh.
        /// </summary>
        private void OnModelRenderingSettingsPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IModelRenderingSettings.ShadingMode))
            {
                mShadingModesCollectionView.MoveCurrentTo(mModelRenderingSettings.ShadingMode.ToString());
            }
            else if (e.PropertyName == nameof(IModelRenderingSettings.PresetsSetting))
            {
                // SupportsPresets reads from PresetsSetting, so it must be re-raised when
                // PresetsSetting is replaced.
                OnPropertyChanged(nameof(SupportsPresets));

                mPresets.Clear();
                foreach (var preset in mModelRenderingSettings.PresetsSetting.Presets)
                    mPresets.Add(preset.Name);
            }
            else if (e.PropertyName == nameof(IModelRenderingSettings.Preset))
            {
                // Guard skips the move while this view model is itself setting Preset, which stops
                // the two handlers from calling each other.
                mCurrentPresetGuard.Guard(
                    () => { mPresetsCollectionView.MoveCurrentTo(mModelRenderingSettings.Preset?.Name); });
            }
            else if (e.PropertyName == nameof(IModelRenderingSettings.Parameters))
            {
                // Replaces the list with one parameter view model per descriptor.
                foreach (var old in mParameters)
                    old.Dispose();
                mParameters.Clear();
                foreach (var p in mModelRenderingSettings.Parameters.Descriptors)
                    mParameters.Add(ParamViewModelFactory.Create(mModelRenderingSettings.Parameters, p));
            }
            else
                OnPropertyChanged(e.PropertyName);
        }

        #endregion //Methods

        #region Properties

        /// <summary>
        ///   Gets or sets the camera field of view.
        /// </summary>
        /// <value>The camera field of view.</value>
        public float CameraFOV
        {
            get { return mModelRenderingSettings.CameraFOV; }
            set { mModelRenderingSettings.CameraFOV = value; }
        }

        /// <summary>
        ///   Gets the available shading modes for current model type.
        /// </summary>
        /// <value>The available shading modes for current model type.</value>
        public ICollectionView ShadingModes => mShadingModesCollectionView;

        /// <summary>
        ///   Gets the available rendering presets for current model type.
        /// </summary>
        /// <value>The available rendering presets for current model type.</value>
        public ICollectionView Presets => mPresetsCollectionView;

        /// <summary>
        ///   Gets a value indicating whether current model type supports shading modes.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if the current model type supports
        ///   shading modes, otherwise <see langword = "false" />.
        /// </value>
        public bool SupportsShadingModes => mModelRenderingSettings.SupportsShadingModes;

        /// <summary>
        ///   Gets a value indicating whether current model type supports rendering presets.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if the current model type supports
        ///   rendering presets, otherwise <see langword = "false" />.
        /// </value>
        public bool SupportsPresets => mModelRenderingSettings.PresetsSetting.SupportsPresets;

        /// <summary>
        ///   Gets a value indicating whether current model type supports ambient color.
        /// </summary>
        /// <value>
        ///   <see langword = "true" /> if the current model type supports
        ///   ambient color, otherwise <see langword = "false" />.
        /// </value>
        public bool SupportsAmbientColor => mModelRenderingSettings.SupportsAmbientColor;

        /// <summary>
        ///   Gets the available camera modes for current model type.
        /// </summary>
        /// <value>The available camera modes for current model type.</value>
        public ICollectionView CameraModes => mCameraModesCollectionView;

        /// <summary>
        ///   Gets or sets the background color.
        /// </summary>
        /// <value>The background color.</value>
        public Color BackgroundColor
        {
            get
            {
                Color color = mModelRenderingSettings.BackgroundColor;
                // A colour stored with zero alpha is shown fully opaque, so a colour picker bound
                // here never displays an invisible colour. Example: A=0, R=10, G=20, B=30 is
                // returned as A=255, R=10, G=20, B=30.
                return color.A == 0
                           ? Color.FromArgb(255, mModelRenderingSettings.BackgroundColor.R,
                                            mModelRenderingSettings.BackgroundColor.G,
                                            mModelRenderingSettings.BackgroundColor.B)
                           : color;
            }
            // The value is stored as given, alpha included.
            set { mModelRenderingSettings.BackgroundColor = value; }
        }

        /// <summary>
        ///   Gets or sets the wireframe color.
        /// </summary>
        /// <value>The wireframe color.</value>
        public Color WireframeColor
        {
            get
            {
                Color color = mModelRenderingSettings.WireframeColor;
                // Same rule as BackgroundColor: zero alpha is returned with alpha 255 and the same
                // RGB.
                return color.A == 0
                           ? Color.FromArgb(255, mModelRenderingSettings.WireframeColor.R,
                                            mModelRenderingSettings.WireframeColor.G,
                                            mModelRenderingSettings.WireframeColor.B)
                           : color;
            }
            set { mModelRenderingSettings.WireframeColor = value; }
        }

        /// <summary>
        ///   Gets or sets the ambient color.
        /// </summary>
        /// <value>The ambient color.</value>
        public Color AmbientColor
        {
            get
            {
                Color color = mModelRenderingSettings.AmbientColor;
                // Same rule as BackgroundColor: zero alpha is returned with alpha 255 and the same
                // RGB.
                return color.A == 0
                           ? Color.FromArgb(255, mModelRenderingSettings.AmbientColor.R,
                                            mModelRenderingSettings.AmbientColor.G,
                                            mModelRenderingSettings.AmbientColor.B)
                           : color;
            }
            set { mModelRenderingSettings.AmbientColor = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the YZ axes are flipped.
        /// </summary>
        /// <value>
        ///   A value indicating whether the YZ axes are
        ///   flipped to support left-handed coordinate systems.
        /// </value>
        public bool FlipYZAxes
        {
            get { return mModelRenderingSettings.FlipYZAxes; }
            set { mModelRenderingSettings.FlipYZAxes = value; }
        }

        /// <summary>
        ///   Gets the available rendering parameters for the current model type.
        /// </summary>
        /// <value>The available rendering parameters for the current model type.</value>
        public ICollectionView Parameters => mParametersCollectionView;

        #endregion //Properties
    }

    /// <summary>
    ///   Represents the view model for a <see cref = "ICameraMode" /> item.
    /// </summary>
    internal class CameraModeViewModel : BaseViewModel
    {
        /// <summary>
        ///   Gets the name of the camera mode.
        /// </summary>
        /// <value>The name of the camera mode.</value>
        public string DisplayName => Mode.DisplayName;

        /// <summary>
        ///   Gets the actual view model underlying camera mode.
        /// </summary>
        /// <value>The actual view model underlying camera mode.</value>
        internal ICameraMode Mode { get; private set; }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "CameraModeViewModel" /> class.
        /// </summary>
        /// <param name = "mode">The actual view model underlying camera mode.</param>
        internal CameraModeViewModel(ICameraMode mode)
        {
            Mode = mode;
        }
    }
}
