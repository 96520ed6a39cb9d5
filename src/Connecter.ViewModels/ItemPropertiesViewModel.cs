/*
 * Shows general file details for a single item: name, folder, whether the file exists on disk, its
 * type, creation and modification times, and its size. It also offers commands to copy the folder
 * path, open the file in Explorer, or select its folder in the app. The overridden hooks are
 * called from ItemPropertiesViewModelBase. ShowItemProperties cancels any earlier description
 * update, fills the lines from the item, and starts a new async description update. Later
 * description or item property changes come back through the change handlers, which rebuild the
 * lines.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.ComponentModel;
using sybelio.Presentation.WPF.Commands;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels
{
    [ExportViewModel("ItemPropertiesViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemPropertiesViewModel))]
    internal class ItemPropertiesViewModel : ItemPropertiesViewModelBase
    {
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IMessageMediator mMessageMediator;
        /// <summary>
        /// Cancels the async file-description update started by ShowItemProperties; it is replaced
        /// on each call and disposed by CancelActions.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;

        private string mFileName;
        private bool mIsPresentInFS;

        private string mDirectoryFullPath;
        private bool mIsDirectoryFullPathDropDownOpen;

        private readonly DelegateCommand mCopyToClipboardCommand;
        private readonly DelegateCommand mOpenInExplorerCommand;
        private readonly DelegateCommand mOpenContainingFolderCommand;

        public override string Title
        {
            get { return "FILE"; }
        }

        public override string PropertiesCategory
        {
            get { return ItemPropertiesCategories.GeneralItemProperties; }
        }

        public string FileName
        {
            get
            {
                return mFileName;
            }
            private set
            {
                if (string.Equals(mFileName, value)) return;
                mFileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public bool IsPresentInFS
        {
            get
            {
                return mIsPresentInFS;
            }
            set
            {
                if (Equals(mIsPresentInFS, value)) return;
                mIsPresentInFS = value;
                OnPropertyChanged("IsPresentInFS");
            }
        }

        public string DirectoryFullPath
        {
            get
            {
                return mDirectoryFullPath;
            }
            private set
            {
                if (string.Equals(mDirectoryFullPath, value)) return;
                mDirectoryFullPath = value;
                OnPropertyChanged("DirectoryFullPath");
            }
        }

        public bool IsDirectoryFullPathDropDownOpen
        {
            get
            {
                return mIsDirectoryFullPathDropDownOpen;
            }
            set
            {
                if (mIsDirectoryFullPathDropDownOpen == value)
                {
                    return;
                }

                mIsDirectoryFullPathDropDownOpen = value;
                OnPropertyChanged("IsDirectoryFullPathDropDownOpen");
            }
        }
        #region CopyDirectoryPathCommand

        public ICommand CopyToClipboardCommand
        {
            get
            {
                return mCopyToClipboardCommand;
            }
        }

        private void CopyToClipboardAction()
        {
            // Each command closes the path drop-down first, even when it then returns without
            // acting.
            IsDirectoryFullPathDropDownOpen = false;

            if (string.IsNullOrEmpty(DirectoryFullPath))
            {
                return;
            }

            try
            {
                // Clipboard access can throw, for example when another process holds the
                // clipboard, so failures are logged instead of propagated.
                Clipboard.SetDataObject(DirectoryFullPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception while trying to copy to Clipboard file's fullpath (CopyToClipboardCommand): {0}", DirectoryFullPath);
            }
        }

        private bool CanCopyToClipboard()
        {
            // Always true, so the command is always enabled; the action itself guards against an
            // empty path.
            return true;
        }

        #endregion CopyDirectoryPathCommand

        #region OpenInExplorerCommand

        public ICommand OpenInExplorerCommand
        {
            get
            {
                return mOpenInExplorerCommand;
            }
        }

        private void OpenInExplorerAction()
        {
            IsDirectoryFullPathDropDownOpen = false;

            // Both the folder and the file name are needed to point Explorer at the file.
            if (!string.IsNullOrEmpty(DirectoryFullPath) && !string.IsNullOrEmpty(FileName))
            {
                WindowsUtils.OpenFileInExplorer(DirectoryFullPath, FileName);
            }
        }

        private bool CanOpenInExplorer()
        {
            return true;
        }
        #endregion OpenInExplorerCommand

        #region OpenContainingFolderCommand
        public ICommand OpenContainingFolderCommand
        {
            get
            {
                return mOpenContainingFolderCommand;
            }
        }

        private void OpenContainingFolderAction()
        {
            IsDirectoryFullPathDropDownOpen = false;

            // An empty path sends no message, so nothing is selected.
            if (!string.IsNullOrEmpty(DirectoryFullPath))
            {
                mMessageMediator.SendMessage(new ExpandAndSelectFolderMessage(DirectoryFullPath, true));
            }
        }

        private bool CanOpenContainingFolder()
        {
            return true;
        }
        #endregion OpenContainingFolderCommand

        [ImportingConstructor]
        public ItemPropertiesViewModel(IDispatcherService dispatcherService,
            IMessageMediator messageMediator,
            IItemTypeSystem itemTypeSystem,
            IItemsManager itemsManager)
            : base(dispatcherService)
        {
            mMessageMediator = messageMediator;
            mItemTypeSystem = itemTypeSystem;
            mItemsManager = itemsManager;

            mCopyToClipboardCommand = new DelegateCommand(CopyToClipboardAction, CanCopyToClipboard);
            mOpenInExplorerCommand = new DelegateCommand(OpenInExplorerAction, CanOpenInExplorer);
            mOpenContainingFolderCommand = new DelegateCommand(OpenContainingFolderAction, CanOpenContainingFolder);
        }

        protected override void ResetState()
        {
            // After a reset the item counts as present, and the name and folder are empty.
            IsPresentInFS = true;

            FileName = string.Empty;
            DirectoryFullPath = string.Empty;

            mProperties.Clear();
        }

        protected override bool CanShowItemProperties(IBaseItem item)
        {
            return true;
        }

        protected override void ShowItemProperties()
        {
            // The previous update is cancelled before a new token is made, so an older item's
            // description update cannot keep running.
            CancelActions();

            mCancellationTokenSource = new CancellationTokenSource();

            RefreshItemProperties();

            //Update file description async, eventually informing ProperyChanged
            mItemsManager.UpdateFileDescriptionAsync(Item, mCancellationTokenSource.Token);
        }

        private void CancelActions()
        {
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
                // The source is disposed after cancelling and set to null, so repeat calls do
                // nothing.
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }
        }

        private void RefreshItemProperties()
        {
            mProperties.Clear();

            // With no item the lines are cleared, but FileName, DirectoryFullPath and
            // IsPresentInFS keep their earlier values.
            if (Item == null)
            {
                return;
            }

            FileName = Item.FileName.Value;
            DirectoryFullPath = Item.DirectoryPath.FullPath;
            IsPresentInFS = !Item.IsFileMissingInFS;

            mProperties.Add(string.Format("Type: {0}", GetItemTypeAsString(Item)));

            // DateTime.MinValue is treated as an unknown time and shown as an empty value; known
            // times get an " h" suffix.
            mProperties.Add("Created: " + (Item.FileDescription.CreationTime == DateTime.MinValue ? "" : Item.FileDescription.CreationTime.ToConnecterDateAndTime() + " h"));
            mProperties.Add("Modified: " + (Item.FileDescription.LastWriteTime == DateTime.MinValue ? "" : Item.FileDescription.LastWriteTime.ToConnecterDateAndTime() + " h"));
            // The size is formatted, and a "0 B" result is shown as empty, so a size of 0 gives
            // "Size: ".
            mProperties.Add("Size: " + (FileUtils.GetSizeReadable(Item.FileDescription.Size, SuffixMode.SI) == "0 B" ? "" : FileUtils.GetSizeReadable(Item.FileDescription.Size, SuffixMode.SI)));
        }

        protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnItemPropertyChanged(sender, e);

            // Only a path or presence change rebuilds the lines here; other item properties get
            // only the base handling.
            if (e.PropertyName == "FilePath" ||
                e.PropertyName == "IsFileMissingInFS")
            {
                RefreshItemProperties();
            }
        }

        protected override void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnFileDescriptionPropertyChanged(sender, e);

            // Any description property change rebuilds all lines, so new times or size appear as
            // the async update delivers them.
            RefreshItemProperties();
        }

        private string GetItemTypeAsString(IBaseItem item)
        {
            // Checks run in order and the first match wins, so an item that counts as both a model
            // and an image shows "3d file".
            if (mItemTypeSystem.IsModel(item))
            {
                return "3d file";
            }

            if (mItemTypeSystem.IsImage(item))
            {
                return "Image";
            }

            if (mItemTypeSystem.IsMaterial(item))
            {
                return "Material";
            }

            return "Other";
        }
    }
}
