/*
 * Holds one file-formats view model for each active setting in the attribute's list and writes
 * them all back together. WrapSettings skips settings whose item type is inactive and turns the
 * rest into an array, so Value, the update loop and disposal share the same instances. When the
 * attribute changes, the current view models are disposed and a fresh array replaces them.
 * Disposing the attribute disposes them too.
 */
using Connecter.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Views
{
    class DynamicAttributeFileFormatsSeletorsList : DynamicAttribute
    {
        private readonly DelayedOperationHelper mDelayedOperationHelper;
        private IEnumerable<FileFormatsViewModel> mViewModels;

        public object Value
        {
            get { return mViewModels; }
            set
            {
                mViewModels = (IEnumerable<FileFormatsViewModel>)value;
                OnPropertyChanged("Value");
            }
        }

        public DynamicAttributeFileFormatsSeletorsList(AttributesCreationArgs args) : base(args)
        {
            mViewModels = WrapSettings();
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

        private void SyncValueWithAttribute()
        {
            DisposeViewModels();
            Value = WrapSettings();
        }

        private void UpdateFileFormatSettingsProperty()
        {
            // Each view model writes its own setting, in the order of the attribute's list.
            foreach (var viewModel in mViewModels)
            {
                viewModel.UpdateSetting();
            }
        }

        protected override void OnAttributeValueChanged()
        {
            mUpdateValueGuard.GuardAndActivate(() => SyncValueWithAttribute());
        }

        private IEnumerable<FileFormatsViewModel> WrapSettings()
        {
            var setting = mAccessor.GetValue<IEnumerable<FileFormatsSetting>>();
            // ToArray matters here. A lazy query would create new view models on every
            // enumeration, so updates and disposal would reach different objects than the ones
            // bound to the UI.
            return setting.Where(s => s.ItemType.IsActive).Select(s => new FileFormatsViewModel(this, s)).ToArray();
        }

        private void DisposeViewModels()
        {
            foreach (var viewModel in mViewModels)
            {
                viewModel.Dispose();
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            DisposeViewModels();
        }
    }
}
