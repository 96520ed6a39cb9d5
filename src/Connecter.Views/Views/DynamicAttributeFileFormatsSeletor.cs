/*
 * Wraps a single file-formats setting in a view model for editing and pushes the edits back into
 * that setting. The selector reads the setting at construction and again whenever the attribute
 * reports a change. On each change it disposes the old view model and exposes a new one through
 * Value. The view model passes its item type, activation flag and extensions to its base class. It
 * writes changes back on each edit in update-on-change mode, or all at once when UpdateSetting
 * runs through the delayed-operation helper.
 */
using Connecter.ViewModels;

namespace Connecter.Views
{
    class DynamicAttributeFileFormatsSeletor : DynamicAttribute
    {
        private readonly DelayedOperationHelper mDelayedOperationHelper;
        private FileFormatsViewModel mViewModel;

        /// <summary>
        /// Typed as object for binding; the setter casts, so assigning anything but a
        /// FileFormatsViewModel throws InvalidCastException.
        /// </summary>
        public object Value
        {
            get { return mViewModel; }
            set
            {
                mViewModel = (FileFormatsViewModel)value;
                OnPropertyChanged("Value");
            }
        }

        public DynamicAttributeFileFormatsSeletor(AttributesCreationArgs args) : base(args)
        {
            var setting = mAccessor.GetValue<FileFormatsSetting>();
            mViewModel = new FileFormatsViewModel(this, setting);
            mDelayedOperationHelper = new DelayedOperationHelper(() => UpdateFileFormatSettingsProperty());
        }

        protected override void UpdateValueCore()
        {
            if (Control.UpdateWithDelay)
            {
                mDelayedOperationHelper.StartDelayedOperation();
            }
            else
            {
                mDelayedOperationHelper.StartImmediateOperation();
            }
        }

        protected void SyncValueWithAttribute()
        {
            // The old view model is disposed before it is replaced. Assigning through Value raises
            // the notification so bindings pick up the new instance.
            mViewModel.Dispose();
            var setting = mAccessor.GetValue<FileFormatsSetting>();
            Value = new FileFormatsViewModel(this, setting);
        }

        private void UpdateFileFormatSettingsProperty()
        {
            mViewModel.UpdateSetting();
        }

        protected override void OnAttributeValueChanged()
        {
            // Wrapped in mUpdateValueGuard, the same guard the other attributes use around their
            // write-backs and resyncs.
            mUpdateValueGuard.GuardAndActivate(() => SyncValueWithAttribute());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mViewModel.Dispose();
        }
    }

    class FileFormatsViewModel : FileFormatsViewModelBase
    {
        private readonly DynamicAttribute mSelector;
        private readonly FileFormatsSetting mSetting;

        public FileFormatsViewModel(DynamicAttribute selector, FileFormatsSetting fileFormatsSetting)
                        : base(fileFormatsSetting.ItemType, (fileFormatsSetting as FileFormatsSettingWithActivation)?.IsActive ?? true, fileFormatsSetting.Extensions)
        {
            mSelector = selector;
            mSetting = fileFormatsSetting;
        }

        internal void UpdateSetting()
        {
            // The activation flag is copied into the setting before the rest of the setting is
            // updated.
            UpdateIsSettingActive();
            Update(mSetting);
        }

        private void UpdateIsSettingActive()
        {
            var settingActive = mSetting as FileFormatsSettingWithActivation;
            if (settingActive != null)
            {
                settingActive.IsActive = IsChecked;
            }
        }

        protected override void OnCheckedChanged()
        {
            base.OnCheckedChanged();
            // In update-on-change mode each checkbox change reaches the setting at once; otherwise
            // it waits for UpdateSetting.
            if (mSelector.UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
            {
                UpdateIsSettingActive();
            }
        }

        protected override void OnFileFormatChanged(FileFormatViewModel fileFormatViewModel)
        {
            base.OnFileFormatChanged(fileFormatViewModel);
            if (mSelector.UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
            {
                // Only the changed format is written back here, not the whole setting.
                fileFormatViewModel.Update(mSetting);
            }
        }
    }
}
