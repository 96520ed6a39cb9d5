/*
 * Extends the pattern editing base with a file format selection and a latest-version-only flag.
 * Derived classes supply the title, the full and selected extension lists, and OnSetFormats.
 * OnApply writes the match pattern, then the exclude pattern, then the formats.
 */
using System.Collections.Generic;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Composition;

namespace Connecter.ViewModels
{
    internal abstract class AutoAssignPreviewsFileFormatsAndPatternsViewModelBase :
      AutoAssignPreviewsPatternsViewModelBase
    {
        protected abstract string FileFormatsTitle { get; }

        private AutoAssignPreviewsFileFormatsViewModel mFileFormatsViewModel;

        protected abstract IList<string> Extensions { get; }

        protected abstract IEnumerable<string> AllExtensions { get; }

        protected abstract void OnSetFormats();

        public AutoAssignPreviewsFileFormatsViewModel FileFormats
        {
            get
            {
                // Built on first access from the derived overrides and reused afterwards. The
                // selected list is passed by reference, so changes to the rows edit the derived
                // class's list directly.
                if (mFileFormatsViewModel == null)
                {
                    mFileFormatsViewModel = new AutoAssignPreviewsFileFormatsViewModel(
                      FileFormatsTitle, AllExtensions, Extensions);
                }

                return mFileFormatsViewModel;
            }
        }

        private bool mIncludeLatestVersionFilesOnly;

        public bool IncludeLatestVersionFilesOnly
        {
            get { return mIncludeLatestVersionFilesOnly; }
            set
            {
                if (mIncludeLatestVersionFilesOnly == value) return;

                mIncludeLatestVersionFilesOnly = value;
                OnPropertyChanged("IncludeLatestVersionFilesOnly");
            }
        }

        protected override void OnApply()
        {
            OnSetMatchPattern();
            OnSetExcludePattern();
            OnSetFormats();
        }
    }
}
