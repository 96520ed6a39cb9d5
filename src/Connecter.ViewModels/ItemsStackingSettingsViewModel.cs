/*
 * Keeps a set of stacking checkboxes for the Items tab in step with persisted settings and with
 * the current-state service. The StackBy* options act as a mutually exclusive group: the
 * OnPropertyChanged override finds the other StackBy* properties by reflection and clears them.
 * Each change to a StackBy* option or to fuzzy matching is pushed to the service as a new
 * StackingSettings. Changes raised by the service are applied back through the same property
 * setters. Two EventCascadeGuard instances wrap these chains: one for the property cascade and one
 * for the exchange with the service. Call Initialize after construction to load the stored values,
 * and SaveSettings to write them back.
 */
using System;
using System.Linq;
using System.Reflection;
using Connecter.Model;

namespace Connecter.ViewModels
{
    ///<summary>
    ///    VM for the settings shown when on the Items tab
    ///</summary>
    internal class ItemsStackingSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Reflection matches this prefix against public property names, so it decides which
        /// options clear each other. Renaming a property to start or stop with it moves that
        /// property into or out of the group.
        /// </summary>
        private const string StackByPrefix = "StackBy";

        private readonly ISettingsManager   mSettingsManager;
        private readonly ICurrentStateService mCurrentStateService;
        /// <summary>
        /// Wraps the clearing cascade in OnPropertyChanged, where the setters it calls re-enter
        /// that override.
        /// </summary>
        private readonly EventCascadeGuard mStackingSettingsGuard = new EventCascadeGuard();
        /// <summary>
        /// Shared by the push to the service and the handler for the service's change event, so
        /// both directions run inside one guard.
        /// </summary>
        private readonly EventCascadeGuard mStackingSettingsExternalUpdatesGuard = new EventCascadeGuard();

        /// <summary>
        /// Starts visible until the first ItemsModeChanged event arrives.
        /// </summary>
        private bool    mIsVisible = true;

        private bool    mStackByName;
        private bool    mEnableFuzzyMatch;
        private bool    mEnableSuffixes;
        private bool    mStackByPbrTextures;
        private bool    mStackByVersionAndVariants;
        private bool    mStackByImageResolution;

        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                if (mIsVisible == value)
                    return;
                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool StackByName
        {
            get { return mStackByName; }
            set
            {
                // Equal values return early, so OnPropertyChanged fires only on a real change.
                // This ends the clearing cascade once the other options are already false.
                if (mStackByName == value)
                    return;
                mStackByName = value;
                OnPropertyChanged("StackByName");
                OnStackByNameChanged();
            }
        }

        private void OnStackByNameChanged()
        {
        }

        public bool EnableFuzzyMatch
        {
            get { return mEnableFuzzyMatch; }
            set
            {
                if (mEnableFuzzyMatch == value)
                    return;
                mEnableFuzzyMatch = value;
                OnPropertyChanged("EnableFuzzyMatch");
                OnEnableFuzzyMatchChanged();
            }
        }

        private void OnEnableFuzzyMatchChanged()
        {
            // The name lacks the StackBy prefix, so the OnPropertyChanged override never pushes
            // this option; it has to be pushed here.
            SetCurrentStateServiceStackingSetting();
        }

        public bool EnableSuffixes
        {
            get { return mEnableSuffixes; }
            set
            {
                if (mEnableSuffixes == value)
                    return;
                mEnableSuffixes = value;
                OnPropertyChanged("EnableSuffixes");
                OnEnableSuffixesChanged();
            }
        }

        private void OnEnableSuffixesChanged()
        {
        }


        public bool StackByPbrTextures
        {
            get { return mStackByPbrTextures; }
            set
            {
                if (mStackByPbrTextures == value)
                    return;
                mStackByPbrTextures = value;
                OnPropertyChanged("StackByPbrTextures");
                OnStackByPbrTexturesChanged();
            }
        }

        private void OnStackByPbrTexturesChanged()
        {
        }

        public bool StackByVersionAndVariants
        {
            get { return mStackByVersionAndVariants; }
            set
            {
                if (mStackByVersionAndVariants == value)
                    return;
                mStackByVersionAndVariants = value;
                OnPropertyChanged("StackByVersionAndVariants");
                OnStackByVersionAndVariantsChanged();
            }
        }

        private void OnStackByVersionAndVariantsChanged()
        {
        }

        public bool StackByImageResolution
        {
            get { return mStackByImageResolution; }
            set
            {
                if (mStackByImageResolution == value)
                    return;
                mStackByImageResolution = value;
                OnPropertyChanged("StackByImageResolution");
                OnStackByImageResolutionChanged();
            }
        }

        private void OnStackByImageResolutionChanged()
        {
        }

        /// <summary>
        /// Only subscribes to the service events; stored settings are not read until Initialize
        /// runs.
        /// </summary>
        public ItemsStackingSettingsViewModel(ISettingsManager settingsManager, ICurrentStateService currentStateService)
        {
            mSettingsManager = settingsManager;
            mCurrentStateService = currentStateService;
            mCurrentStateService.ItemsModeChanged += OnCurrentStateServiceItemsModeChangedEventHandler;
            mCurrentStateService.StackingSettingsChanged += OnCurrentStateServiceStackingSettingsChangedEventHandler;
        }

        public void Initialize()
        {
            var stackingSettings = mSettingsManager.StackingSettings;
            // Version 0 is the stored format that predates SaveSettings, which always writes
            // Version 1.
            if (stackingSettings.Version == 0)
            {
                // Old version didn't have the StackByName settings, so need to copy the old value.
                UpdateFromStackingSettings(stackingSettings);
                // Set after the bulk update so the legacy EnableStacking value wins over the
                // stored StackByName. If that value is true, the cascade then clears every other
                // StackBy option.
                StackByName = stackingSettings.EnableStacking;
            }
            else
            {
                // Setting StackByName first clears the other options. UpdateFromStackingSettings
                // then sets them from storage, and reassigning StackByName there does nothing
                // because the value is the same.
                StackByName = stackingSettings.StackByName;
                UpdateFromStackingSettings(stackingSettings);
            }
        }

        public void SaveSettings()
        {
            // Stored as Version 1, so the next Initialize takes the StackByName branch.
            mSettingsManager.StackingSettings = CreateStackingSettings();
        }

        private StackingSettings CreateStackingSettings()
        {
            return new StackingSettings(IsStackingEnabled(), StackByName, EnableFuzzyMatch, StackByPbrTextures, StackByVersionAndVariants, StackByImageResolution)
                       {
                           Version = 1
                       };
        }

        /// <summary>
        /// True if any StackBy flag is set. With every box unchecked, EnableStacking is saved as
        /// false.
        /// </summary>
        private bool IsStackingEnabled()
        {
            // Just a fail-safe in case UI still allow all the checkboxes unchecked.
            return StackByName || StackByPbrTextures || StackByVersionAndVariants || StackByImageResolution;
        }

        private void SetCurrentStateServiceStackingSetting()
        {
            mStackingSettingsExternalUpdatesGuard.GuardAndActivate(() =>
                {
                    // When the service echoes this assignment through StackingSettingsChanged, the
                    // handler reaches the guard while it is already active.
                    mCurrentStateService.StackingSettings = CreateStackingSettings();
                }, null);
        }

        /// <summary>
        /// The panel is shown in every items mode except the stack view and the references view (stacking settings do not apply there).
        /// </summary>
        private void RefreshIsVisible(StateServiceItemsModeChangedEventArgs e)
        {
            IsVisible = e.NewValue != ItemsSupplyMode.StackView &&
                        e.NewValue != ItemsSupplyMode.ReferencesView;
        }

        private System.Collections.Generic.IEnumerable<PropertyInfo> GetStackByPropertiesExcept(string propertyNameToIgnore)
        {
            // GetProperties returns public properties only. For "StackByName" this yields
            // StackByPbrTextures, StackByVersionAndVariants and StackByImageResolution, while
            // IsVisible, EnableFuzzyMatch and EnableSuffixes never match.
            return GetType().GetProperties().Where(p => p.Name.StartsWith(StackByPrefix) && !string.Equals(p.Name, propertyNameToIgnore));
        }

        private void UpdateFromStackingSettings(StackingSettings stackingSettings)
        {
            StackByName = stackingSettings.StackByName;
            EnableFuzzyMatch = stackingSettings.EnableFuzzyMatching;
            StackByPbrTextures = stackingSettings.StackByPbrTextures;
            StackByVersionAndVariants = stackingSettings.StackByVersionAndVariants;
            StackByImageResolution = stackingSettings.StackByImageResolution;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            mStackingSettingsGuard.GuardAndActivate(() =>
                {
                    // The group is cleared whenever any StackBy option changes, including a change
                    // to false, so unchecking one option also leaves the others false.
                    if (propertyName.StartsWith(StackByPrefix))
                    {
                        foreach (var otherStackByProperty in GetStackByPropertiesExcept(propertyName))
                        {
                            // Each SetValue calls the property setter, which raises
                            // OnPropertyChanged again inside the active guard.
                            otherStackByProperty.SetValue(this, false);
                        }
                        SetCurrentStateServiceStackingSetting();
                    }
                }, null);
        }

        void OnCurrentStateServiceItemsModeChangedEventHandler(object sender, StateServiceItemsModeChangedEventArgs e)
        {
            RefreshIsVisible(e);
        }

        private void OnCurrentStateServiceStackingSettingsChangedEventHandler(object sender, sybelio.OldNewValueEventArgs<StackingSettings> e)
        {
            mStackingSettingsExternalUpdatesGuard.GuardAndActivate(() =>
                {
                    // The setters called here can reach SetCurrentStateServiceStackingSetting,
                    // which uses this same guard.
                    UpdateFromStackingSettings(e.NewValue);
                }, null);
        }
    }
}
