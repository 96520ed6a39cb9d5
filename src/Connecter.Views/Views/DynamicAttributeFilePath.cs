/*
 * Edits a file-path attribute as a text value with a browse command, converting between string and
 * FilePath at the edges. The setter rejects a value that matches the current text. For parameters
 * with a file filter, it also rejects a path whose extension does not pass that filter. In
 * update-on-change mode each accepted value is written back at once through UpdateValue; otherwise
 * it waits for an explicit update. Attribute changes flow back into Value by reading the FilePath
 * again.
 */
using Connecter.IO;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using System;

namespace Connecter.Views
{
    internal class DynamicAttributeFilePath : DynamicAttribute
    {
        private readonly IFileBrowserDialog mFileBrowserDialog;

        private string mValue;
        public string Value
        {
            get => mValue;
            set
            {
                if (!ShouldAssignValue(value))
                {
                    return;
                }

                mValue = value;
                OnPropertyChanged("Value");
                if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
                {
                    mUpdateValueGuard.GuardAndActivate(() => UpdateValue());
                }
            }
        }

        public DelegateCommand SelectCommand { get; set; }

        /// <summary>
        /// async void, so the command fires and forgets. An empty browse result leaves Value as it
        /// was.
        /// </summary>
        private async void SelectCommandAction()
        {
            FilePath path = await mFileBrowserDialog.BrowseForFileAsync(GetDialogFilter());
            if (path.IsNotNullOrEmpty())
            {
                // Assigning through Value applies the same filter check as typed input.
                Value = path.FullPath;
            }
        }

        private DialogFilesFilter GetDialogFilter()
        {
            // Descriptors that are not parameters get no filter (null).
            return Descriptor is ParameterDescriptor ? ((ParameterDescriptor)Descriptor).FileSelectorFilter : null;
        }

        public DynamicAttributeFilePath(IFileBrowserDialog fileBrowserDialog, AttributesCreationArgs args) : base(args)
        {
            mFileBrowserDialog = fileBrowserDialog;
            SelectCommand = new DelegateCommand(SelectCommandAction);

            var path = mAccessor.GetValue();
            if (path != null)
            {
                // The raw value is cast, so a value that is not a FilePath throws here. The field
                // is set directly, so construction neither notifies nor writes back.
                mValue = ((FilePath)path).FullPath;
            }
        }

        protected override void UpdateValueCore()
        {
            mAccessor.SetValue(GetValueForPropertyUpdate());
        }

        protected override void OnAttributeValueChanged()
        {
            mUpdateValueGuard.GuardAndActivate(() => SyncValueWithAttribute());
        }

        internal override bool IsValueSetInUIControl
        {
            get { return StringUtil.IsNotNullOrEmpty(Value); }
        }

        private void SyncValueWithAttribute()
        {
            var path = mAccessor.GetValue<FilePath>();
            Value = path == null ? null : path.FullPath;
        }

        private object GetValueForPropertyUpdate()
        {
            return Value != null ? StringUtil.ToFilePath(Value) : null;
        }

        private bool ShouldAssignValue(string newValue)
        {
            // An unchanged text stops here, so a no-op assignment neither notifies nor writes
            // back.
            if (StringMatcher.ExactMatch(mValue, newValue))
            {
                return false;
            }
            var parameterDescriptor = Descriptor as ParameterDescriptor;
            // A null or empty value that differs from the current one skips the filter and is
            // accepted.
            if (parameterDescriptor != null && parameterDescriptor.FileSelectorFilter != null && StringUtil.IsNotNullOrEmpty(newValue))
            {
                var extension = PathUtil.GetExtension(newValue).ToFileExtension();
                // A path whose extension fails the filter is ignored, and the old value stays in
                // place.
                return parameterDescriptor.FileSelectorFilter.PassesFilter(extension);
            }
            return true;
        }
    }
}
