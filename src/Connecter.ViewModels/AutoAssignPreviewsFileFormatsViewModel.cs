/*
 * Turns the list of supported extensions into checkbox rows and keeps the selected extension list
 * in step with them. The constructor checks the rows whose extension is already selected. After
 * that, a PropertyChanged handler on each row adds or removes its extension in the shared list.
 * Checked rows are tracked so that a lone checked row can be disabled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Connecter.ViewModels
{
    internal class AutoAssignPreviewsFileFormatsViewModel : BaseViewModel
    {
        private readonly IList<string> mExtensions;

        public string Title
        {
            get; private set;
        }

        private readonly ListCollectionView mExtensionsCollectionView;
        public ICollectionView ExtensionsCollectionView
        {
            get { return mExtensionsCollectionView; }
        }

        private IList<AutoAssignPreviewsFileFormatViewModel> mCheckedViewModels =
          new List<AutoAssignPreviewsFileFormatViewModel>();

        public AutoAssignPreviewsFileFormatsViewModel(string title,
          IEnumerable<string> allExtensions, IList<string> extensions)
        {
            Title = title;
            mExtensions = extensions;

            var extensionViewModels = new List<AutoAssignPreviewsFileFormatViewModel>();

            // Uses the default case-sensitive ordinal string comparison. A selected extension that
            // is missing from allExtensions gets no row but stays in the list.
            var filteredExtensions = new HashSet<string>(extensions);

            foreach (string extension in allExtensions)
            {
                var fileFormatViewModel = new AutoAssignPreviewsFileFormatViewModel(extension);
                fileFormatViewModel.IsChecked = filteredExtensions.Contains(extension);

                if (fileFormatViewModel.IsChecked)
                {
                    mCheckedViewModels.Add(fileFormatViewModel);
                }
                        
                // Subscribed only after IsChecked is set, so the initial state neither runs the
                // handler nor changes the shared list.
                fileFormatViewModel.PropertyChanged +=
                    OnFileFormatViewModelPropertyChangedEventHandler;

                extensionViewModels.Add(fileFormatViewModel);
            }

            if (mCheckedViewModels.Count == 1)
            {
                mCheckedViewModels[0].IsEnabled = false;
            }

            mExtensionsCollectionView = new ListCollectionView(extensionViewModels);
        }

        private void OnFileFormatViewModelPropertyChangedEventHandler(object sender,
            PropertyChangedEventArgs args)
        {
            if(args.PropertyName != "IsChecked")
                return;

            var fileFormatViewModel = (AutoAssignPreviewsFileFormatViewModel)sender;

            if (fileFormatViewModel.IsChecked)
            {
                // A count of one means the sole checked row is the disabled one, so checking a
                // second row re-enables it.
                if (mCheckedViewModels.Count == 1)
                {
                    mCheckedViewModels[0].IsEnabled = true;
                }

                mExtensions.Add(fileFormatViewModel.Extension);
                mCheckedViewModels.Add(fileFormatViewModel);
            }
            else
            {
                // Counted before removal. With two checked rows, unchecking one leaves a single
                // row, which is then disabled. For example, with obj and stl checked, unchecking
                // stl sees a count of 2 and obj becomes disabled.
                bool lastExtension = mCheckedViewModels.Count == 2;

                mExtensions.Remove(fileFormatViewModel.Extension);
                mCheckedViewModels.Remove(fileFormatViewModel);

                if (lastExtension)
                {
                    mCheckedViewModels[0].IsEnabled = false;
                }
            }
        }
    }
}
