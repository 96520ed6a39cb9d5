/*
 * Base view model for the file list of one web product. Each product file is wrapped in a child
 * view model in an observable collection, shown through a ListCollectionView. A match command and
 * a "StartMatchingWithPhysicalFilesMessage" message both ask for a folder and pass it to the
 * overridable MatchWithPhysicalFiles, which is empty here. IsMatchingFiles turns the command off
 * and switches its caption while matching runs. Disposal disposes the children and unregisters the
 * message handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Services;

using sybelio;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    internal class WebProductDetailsFilesViewModelBase : BaseViewModel
    {
        #region Fields

        readonly IMessageMediator mMessageMediator;

        protected readonly IWebProduct mWebProduct;
        protected readonly WebProductDetailsViewModel mContainingVM;
        protected readonly IDispatcherService mDispatcherService;

        /// <summary>
        /// Shown by MatchedFilesCountStr; 3 matched of 5 files reads "3 out of 5 files matched".
        /// </summary>
        protected int mAllMatchedFilesCnt;
        protected readonly ObservableCollection<WebProductFileViewModelBase> mFiles;
        protected readonly ListCollectionView mFilesCollectionView;

        DelegateCommand mMatchWithPhysicalFilesCommand;
        protected bool mIsMatchingFiles;

        #endregion // Fields

        #region Properties

        internal IDispatcherService DispatcherService
        {
            get { return mDispatcherService; }
        }

        public System.ComponentModel.ICollectionView Files { get { return mFilesCollectionView; } }

        #region MatchWithPhysicalFilesCommand

        public ICommand MatchWithPhysicalFilesCommand
        {
            get { return mMatchWithPhysicalFilesCommand; }
        }

        /// <summary>
        /// Only an OK result records the analytics feature and starts matching with the chosen
        /// directory; any other choice does nothing.
        /// </summary>
        private void MatchWithPhysicalFilesAction()
        {
            var folderBrowserDialog = CompositionCore.Get<IFolderBrowserDialog>();
            var options = new FolderBrowserDialogOptions("select a directory to search in");
            var folderBrowserDialogResult = folderBrowserDialog.ShowDialog("Select folder");
            if (folderBrowserDialogResult.UserChoice == DialogUserChoice.OK)
            {
                Analytics.TrackFeature(Analytics.Features.WebProducts_ManualMatch);
                MatchWithPhysicalFiles(folderBrowserDialogResult.DirectoryPath);
            }
        }

        private bool CanMatchWithPhysicalFiles()
        {
            // Disabled while matching so a second run cannot start.
            return !mIsMatchingFiles;
        }

        public string MatchWithPhysicalFulesCommandCaption
        {
            get
            {
                if (!mIsMatchingFiles)
                    return "match more files";
                return "matching ...";
            }
        }

        #endregion MatchWithPhysicalFilesCommand

        public bool IsMatchingFiles
        {
            get { return mIsMatchingFiles; }
            // A change also re-queries the command's availability and refreshes the caption;
            // setting the same value does nothing.
            protected set
            {
                if (mIsMatchingFiles == value)
                    return;
                mIsMatchingFiles = value;
                OnPropertyChanged("IsMatchingFiles");
                OnIsMatchingFilesChanged();
            }
        }

        private void OnIsMatchingFilesChanged()
        {
            mMatchWithPhysicalFilesCommand.RaiseCanExecuteChanged();
            OnPropertyChanged("MatchWithPhysicalFulesCommandCaption");
        }

        public string MatchedFilesCountStr
        {
            get { return string.Format("{0} out of {1} files matched", mAllMatchedFilesCnt, mFiles.Count); }
        }

        #endregion // Properties

        #region Constructor(s)
        public WebProductDetailsFilesViewModelBase(IWebProduct webproduct, IMessageMediator messageMediator, WebProductDetailsViewModel containingVM)
        {
            mWebProduct = webproduct;
            mContainingVM = containingVM;

            mMessageMediator = messageMediator;
            // The message runs the same folder-pick flow as the command; OnDispose removes the
            // handler.
            mMessageMediator.RegisterHandler("StartMatchingWithPhysicalFilesMessage", MatchWithPhysicalFilesAction);

            mDispatcherService = CompositionCore.Get<IDispatcherService>();

            mFiles = new ObservableCollection<WebProductFileViewModelBase>();
            mFilesCollectionView = new ListCollectionView(mFiles);

            mMatchWithPhysicalFilesCommand = new DelegateCommand(this.MatchWithPhysicalFilesAction, this.CanMatchWithPhysicalFiles);

            // A virtual call from the constructor, so an override runs before the derived class's
            // constructor body.
            InitializeCollection();
        }

        #endregion // Constructor(s)

        #region Business Routines
        /// <summary>
        /// Adds one child per product file, each given this view model as its parent.
        /// </summary>
        protected virtual void InitializeCollection()
        {
            foreach (var imodel in mWebProduct.ProductFiles)
            {
                mFiles.Add(new WebProductFileViewModelBase(imodel, this));
            }
        }

        /// <summary>
        /// Does nothing here; derived classes supply the matching.
        /// </summary>
        protected virtual void MatchWithPhysicalFiles(DirectoryPath path)
        {
        }
        #endregion // Business Routines

        #region Dispose

        protected override void OnDispose()
        {
            base.OnDispose();

            // Dispose towards children:
            var list = new List<WebProductFileViewModelBase>(mFiles);
            mFiles.Clear();
            foreach (var fvm in list)
            {
                fvm.Dispose();
            }

            mMessageMediator.UnregisterHandler("StartMatchingWithPhysicalFilesMessage", MatchWithPhysicalFilesAction);
        }

        #endregion Dispose
    }
}
