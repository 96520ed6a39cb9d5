/*
 * Shows one row of asset statistics for a file: a title such as "Bitmaps: " and a text built from
 * an AssetTypeStats, plus a command that isolates the related asset files in the files view. When
 * the stats are null, the text is "Unknown" and the path list is empty, so the command does
 * nothing. The parent supplies the current state service that the command uses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Connecter.IO;
using Connecter.Model;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ItemDetails
{
    internal class MaxAssetItemTypeInfo : BaseViewModel
    {
        #region Constructor

        public MaxAssetItemTypeInfo(MaxItemDetailsViewModel parent, string title, AssetTypeStats assetTypeStats)
        {
            this.mParent = parent;
            this.mItemTypeNameTitle = title;

            // The parent passes null for a multi-item selection, which produces the "Unknown" row
            // with no paths.
            if (assetTypeStats != null)
            {
                this.mAssetsText       = this.BuildStatsText(assetTypeStats);
                this.mAssetsPaths      = assetTypeStats.AssetFilePaths;
            }
            else
            {
                this.mAssetsText       = "Unknown";
                this.mAssetsPaths      = Enumerable.Empty<FilePath>();
            }

            this.mShowAssetsInFilesPanelCommand = new DelegateCommand(this.ShowAssetsInFilesPanelAction);
        }

        #endregion

        #region Private Fields

        private readonly MaxItemDetailsViewModel mParent;
        private readonly IEnumerable<FilePath> mAssetsPaths;
        private string mItemTypeNameTitle;
        private string mAssetsText;
        private readonly DelegateCommand mShowAssetsInFilesPanelCommand;

        #endregion

        #region Properties

        private ICurrentStateService CurrentStateService => this.mParent.CurrentStateService;

        public string ItemTypeNameTitle
        {
            get { return this.mItemTypeNameTitle; }
            set
            {
                if (string.Equals(this.mItemTypeNameTitle, value))
                    return;
                this.mItemTypeNameTitle = value;
                this.OnPropertyChanged(nameof(this.ItemTypeNameTitle));
            }
        }

        public string AssetsText
        {
            get { return this.mAssetsText; }
            set
            {
                if (string.Equals(this.mAssetsText, value))
                    return;
                this.mAssetsText = value;
                this.OnPropertyChanged(nameof(this.AssetsText));
            }
        }

        public ICommand ShowAssetsInFilesPanelCommand => this.mShowAssetsInFilesPanelCommand;

        #endregion

        #region Private Functions

        private void ShowAssetsInFilesPanelAction()
        {
            // An empty path list, including the null-stats case, leaves the current mode unchanged
            // instead of entering isolate mode with nothing in it.
            if (this.mAssetsPaths.Any())
            {
                this.CurrentStateService.EnterIsolateViewItemsMode(this.mAssetsPaths);
            }
        }

        /// <summary>
        /// Starts with the total count and appends the missing and found parts only when they are
        /// above zero. Example: 5 assets with 2 missing and 3 found first gives "5 (2 missing)",
        /// then the ')' is dropped and ", 3 found)" appended, giving "5 (2 missing, 3 found)". With
        /// 0 missing and 5 found the result is "5 (5 found)", and with both at zero it is just "5".
        /// </summary>
        private string BuildStatsText(AssetTypeStats assetStats)
        {
            var statsText = new StringBuilder(assetStats.AssetsCount.ToString());
            if (assetStats.MissingAssetsCount > 0)
            {
                statsText.AppendFormat(" ({0} missing)", assetStats.MissingAssetsCount);
            }
            if (assetStats.FoundAssetsCount > 0)
            {
                if (assetStats.MissingAssetsCount > 0)
                {
                    // Remove ')'
                    statsText.Remove(statsText.Length - 1, 1);
                    statsText.AppendFormat(", {0} found)", assetStats.FoundAssetsCount);
                }
                else
                {
                    statsText.AppendFormat(" ({0} found)", assetStats.FoundAssetsCount);
                }
            }
            return statsText.ToString();
        }
        #endregion
    }
}
