/*
 * Represents one checkable file extension in a format drop-down. Each real change of IsChecked
 * first notifies the view, then tells the parent, which updates the stored extensions and the
 * all-selected flag. The constructor sets the initial state on the field, so building a row
 * reports nothing to the parent.
 */
using sybelio.Presentation.WPF.Commands;
using Connecter;
using Connecter.Components;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class FileFormatViewModel : BaseViewModel
    {
        private readonly DuplicateAssetsFinderFileFormatsViewModel mParent;
        private bool mIsChecked;

        /// <summary>
        /// Gets the extension
        /// </summary>
        public FileExtension Extension { get; private set; }

        /// <summary>
        /// Indicates whether the file format is checked (or not)
        /// </summary>
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                if (mIsChecked == value)
                    return;

                mIsChecked = value;
                OnPropertyChanged("IsChecked");
                mParent.FileFormatChanged(this);
            }
        }

        public FileFormatViewModel(DuplicateAssetsFinderFileFormatsViewModel parent, FileExtension extension, bool isChecked)
        {
            mParent = parent;
            Extension = extension;
            mIsChecked = isChecked;
        }
    }
}
