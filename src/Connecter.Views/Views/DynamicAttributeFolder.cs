/*
 * Edits a folder-path attribute as text with a browse command, converting between string and
 * DirectoryPath. Unlike the file-path attribute, the setter accepts any value and raises a change
 * notification even when the value is unchanged. In update-on-change mode every assignment,
 * including one from the browse dialog, is written back at once. Otherwise the write waits for
 * UpdateValue.
 */
using Connecter.IO;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
    internal class DynamicAttributeFolder : DynamicAttribute
    {
        private readonly IFolderBrowserDialog mFolderBrowserDialog;

        private string mValue;
        public string Value
        {
            get => mValue;
            set
            {
                mValue = value;
                OnPropertyChanged("Value");
                if (UpdateMode == DynamicAttributesControlUpdateMode.UpdateOnChange)
                {
                    mUpdateValueGuard.GuardAndActivate(() => UpdateValue());
                }
            }
        }

        public DelegateCommand SelectCommand { get; set; }

        private async void SelectCommandAction()
        {
            DirectoryPath path = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder");
            if (path.IsNotNullOrEmpty())
            {
                Value = path.FullPath;
            }
        }

        public DynamicAttributeFolder(IFolderBrowserDialog folderBrowserDialog, AttributesCreationArgs args) : base(args)
        {
            mFolderBrowserDialog = folderBrowserDialog;
            SelectCommand = new DelegateCommand(SelectCommandAction);

            var path = mAccessor.GetValue();
            if (path != null)
            {
                // The raw value is cast, so a value that is not a DirectoryPath throws. The field
                // is set directly, so construction neither notifies nor writes back.
                mValue = ((DirectoryPath)path).FullPath;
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
            var path = mAccessor.GetValue<DirectoryPath>();
            // A missing path on the attribute clears the text.
            Value = path == null ? null : path.FullPath;
        }

        private object GetValueForPropertyUpdate()
        {
            // Null text becomes a null attribute value; empty text still goes through
            // ToDirectoryPath.
            return Value != null ? Value.ToDirectoryPath() : null;
        }
    }
}
