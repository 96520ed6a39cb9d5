/*
 * Sizes the two previews panes, single and multi, and the splitter between them along one axis of
 * a panel, and publishes each size through property change notifications. A derived class reports
 * the panel's extent to UpdateSize. The nested LayoutData keeps the remembered split and rescales
 * it. UpdateLayout uses the tab-availability flags and the collapse toggle to choose whether that
 * split, one pane over the whole panel, or nothing is shown. The displayed size setters write back
 * into LayoutData through mChangeGuard, and UpdateLayout makes its writes inside
 * mChangeGuard.ActivateFor. SetViewModel has to run before RestoreLayout or UpdateSize, because
 * LayoutData's size setters write to the view model.
 */
using Connecter.ViewModels;

using sybelio;
using sybelio.ComponentModel;

using System;
using System.Windows;

namespace Connecter.Views
{
    public abstract class PreviewsPanelLayoutManagerBase : NotifyingPropertyChangeObject
    {
        /// <summary>
        /// Used as the displayed splitter size, and also subtracted from or added to the panel size
        /// when LayoutData splits or restores it.
        /// </summary>
        private const double DefaultGridSplitterSize = 12d;
        /// <summary>
        /// The remembered split; the displayed sizes below can differ from it, for example when one
        /// pane fills the whole panel.
        /// </summary>
        private readonly LayoutData mLayoutData;
        private readonly EventCascadeGuard mChangeGuard;
        /// <summary>
        /// The extent last passed to UpdateSize; a pane shown alone takes all of it.
        /// </summary>
        private double mPanelSize;
        /// <summary>
        /// User toggle flipped by CollapseExpandSinglePreviewsPanel; it is also cleared whenever
        /// the single pane is given a positive size.
        /// </summary>
        private bool mIsSinglePreviewsPanelCollapsed;
        private bool mHasCollapsedPanels;
        private double mSinglePreviewsPanelSize;
        private double mMultiPreviewsPanelSize;
        private double mGridSplitterSize;
        private bool mHasAvailableTabsForSinglePreviewsPanel;
        private bool mHasAvailableTabsForMultiPreviewsPanel;

        public PreviewsPanelLayoutManagerBase()
        {
            mLayoutData = new LayoutData();
            mChangeGuard = new EventCascadeGuard();
        }

        public bool HasCollapsedPanels
        {
            get
            {
                return mHasCollapsedPanels;
            }
            set
            {
                if (mHasCollapsedPanels == value)
                    return;

                mHasCollapsedPanels = value;

                OnPropertyChanged("HasCollapsedPanels");
            }
        }

        public double SinglePreviewsPanelSize
        {
            get
            {
                return mSinglePreviewsPanelSize;
            }
            set
            {
                if (mSinglePreviewsPanelSize == value)
                    return;

                mSinglePreviewsPanelSize = value;

                OnPropertyChanged("SinglePreviewsPanelSize");

                RefreshHasCollapsedPanels();

                // A positive single size, for example from the restored split, ends the collapsed
                // state, so the next UpdateLayout shows the split again.
                if (mSinglePreviewsPanelSize > 0)
                    mIsSinglePreviewsPanelCollapsed = false;

                // Copies the displayed size into the remembered split, which also updates the view
                // model's collapsed flag.
                mChangeGuard.Guard(() => mLayoutData.SinglePreviewsPanelSize = mSinglePreviewsPanelSize);
            }
        }

        public double MultiPreviewsPanelSize
        {
            get
            {
                return mMultiPreviewsPanelSize;
            }
            set
            {
                if (mMultiPreviewsPanelSize == value)
                    return;

                mMultiPreviewsPanelSize = value;

                OnPropertyChanged("MultiPreviewsPanelSize");

                RefreshHasCollapsedPanels();

                mChangeGuard.Guard(() => mLayoutData.MultiPreviewsPanelSize = mMultiPreviewsPanelSize);
            }
        }

        public double GridSplitterSize
        {
            get
            {
                return mGridSplitterSize;
            }
            set
            {
                if (mGridSplitterSize == value)
                    return;

                mGridSplitterSize = value;

                OnPropertyChanged("GridSplitterSize");
            }
        }

        public bool HasAvailableTabsForSinglePreviewsPanel
        {
            get
            {
                return mHasAvailableTabsForSinglePreviewsPanel;
            }
            set
            {
                if (mHasAvailableTabsForSinglePreviewsPanel == value)
                    return;

                mHasAvailableTabsForSinglePreviewsPanel = value;

                OnPropertyChanged("HasAvailableTabsForSinglePreviewsPanel");

                // A tab-availability change can switch which layout case applies, so the layout is
                // recomputed at once.
                this.OnHasAvailableTabsForSinglePreviewsPanelChanged();
            }
        }

        public bool HasAvailableTabsForMultiPreviewsPanel
        {
            get
            {
                return mHasAvailableTabsForMultiPreviewsPanel;
            }
            set
            {
                if (mHasAvailableTabsForMultiPreviewsPanel == value)
                    return;

                mHasAvailableTabsForMultiPreviewsPanel = value;

                OnPropertyChanged("HasAvailableTabsForMultiPreviewsPanel");

                this.OnHasAvailableTabsForMultiPreviewsPanelChanged();
            }
        }

        /// <summary>
        /// Also pushes LayoutData's current zero-size states to the view model as collapsed flags.
        /// </summary>
        public void SetViewModel(IPreviewsPanelMainViewModel viewModel)
        {
            mLayoutData.SetViewModel(viewModel);
        }

        /// <summary>
        /// Sizes go into LayoutData only; the displayed sizes change on the next UpdateSize.
        /// </summary>
        public void RestoreLayout(PreviewsPanelLayoutData layoutData)
        {
            this.mLayoutData.Restore(layoutData.SinglePreviewsPanelSize, layoutData.MultiPreviewsPanelSize);

            this.mIsSinglePreviewsPanelCollapsed = layoutData.IsSinglePreviewsPanelCollapsed;
        }

        /// <summary>
        /// Sizes come from LayoutData, not from the displayed properties.
        /// </summary>
        public PreviewsPanelLayoutData GetLayout()
        {
            return new PreviewsPanelLayoutData()
            {
                IsSinglePreviewsPanelCollapsed = this.mIsSinglePreviewsPanelCollapsed,
                MultiPreviewsPanelSize = this.mLayoutData.MultiPreviewsPanelSize,
                SinglePreviewsPanelSize = this.mLayoutData.SinglePreviewsPanelSize
            };
        }

        public void CollapseExpandSinglePreviewsPanel()
        {
            mIsSinglePreviewsPanelCollapsed = !mIsSinglePreviewsPanelCollapsed;

            this.UpdateLayout();
        }

        public abstract void SizeChanged(SizeChangedInfo sizeInfo);

        /// <summary>
        /// oldSize and newSize are extents along the derived class's axis.
        /// </summary>
        protected void UpdateSize(double oldSize, double newSize)
        {
            mPanelSize = newSize;

            // A previous size of zero means the first real layout pass: Initialize applies the
            // default split there, or adjusts the sizes restored before it.
            if (DoubleUtil.IsZero(oldSize))
            {
                mLayoutData.Initialize(mPanelSize);
            }
            else
            {
                mLayoutData.Adjust(mPanelSize);
            }

            this.UpdateLayout();
        }

        private void RefreshHasCollapsedPanels()
        {
            // Either pane at zero or below counts, so a single pane shown over the whole panel
            // also sets this.
            this.HasCollapsedPanels = this.mSinglePreviewsPanelSize <= 0 || this.mMultiPreviewsPanelSize <= 0;
        }

        /// <summary>
        /// With both tab flags true and no collapse, the remembered split is shown with a 12
        /// splitter. With only single tabs, the single pane takes the whole panel. With multi tabs,
        /// the multi pane takes the panel, keeping the splitter only while the single pane is
        /// collapsed but has tabs. With no tabs, everything is zero.
        /// </summary>
        private void UpdateLayout()
        {
            mChangeGuard.ActivateFor(() =>
            {
                if (this.mIsSinglePreviewsPanelCollapsed == false && this.HasAvailableTabsForSinglePreviewsPanel)
                {
                    if (this.HasAvailableTabsForMultiPreviewsPanel)
                        this.UpdateFromLayoutData();
                    else
                        this.ShowSinglePreviewsPanelOnWholePanel();
                }
                else if (this.HasAvailableTabsForMultiPreviewsPanel)
                {
                    bool showSplitter = this.mIsSinglePreviewsPanelCollapsed && this.HasAvailableTabsForSinglePreviewsPanel;

                    this.ShowMultiPreviewsPanelOnWholePanel(showSplitter);
                }
                else
                {
                    this.SinglePreviewsPanelSize = 0;
                    this.MultiPreviewsPanelSize = 0;
                    this.GridSplitterSize = 0;
                }
            });
        }

        private void UpdateFromLayoutData()
        {
            this.GridSplitterSize = DefaultGridSplitterSize;
            this.SinglePreviewsPanelSize = mLayoutData.SinglePreviewsPanelSize;
            this.MultiPreviewsPanelSize = mLayoutData.MultiPreviewsPanelSize;
        }

        private void ShowSinglePreviewsPanelOnWholePanel()
        {
            this.GridSplitterSize = 0;
            // The splitter is zero here, so the whole mPanelSize goes to the single pane.
            this.SinglePreviewsPanelSize = mPanelSize;
            this.MultiPreviewsPanelSize = 0;
        }

        private void ShowMultiPreviewsPanelOnWholePanel(bool showSplitter)
        {
            this.GridSplitterSize = showSplitter ? DefaultGridSplitterSize : 0;
            this.SinglePreviewsPanelSize = 0;
            this.MultiPreviewsPanelSize = mPanelSize;
        }

        private void OnHasAvailableTabsForSinglePreviewsPanelChanged()
        {
            this.UpdateLayout();
        }

        private void OnHasAvailableTabsForMultiPreviewsPanelChanged()
        {
            this.UpdateLayout();
        }

        /// <summary>
        /// Holds the split as plain numbers against the PanelSize it was computed for, and mirrors
        /// each pane's zero size to the view model.
        /// </summary>
        internal class LayoutData
        {
            /// <summary>
            /// Share of the space beside the splitter that the single pane gets when nothing was
            /// restored.
            /// </summary>
            private const double InitialSinglePreviewsPanelSizePercentage = 0.25;
            private IPreviewsPanelMainViewModel mViewModel;

            /// <summary>
            /// Zero until Restore or the first Update; Initialize uses that zero to tell a fresh
            /// start from a restored one.
            /// </summary>
            public double PanelSize;

            private double mSinglePreviewsPanelSize;
            private double mMultiPreviesPanelSize;
            public double SinglePreviewsPanelSize
            {
                get
                {
                    return this.mSinglePreviewsPanelSize;
                }
                set
                {
                    this.mSinglePreviewsPanelSize = value;

                    // An exactly zero size (within DoubleUtil's tolerance) marks the pane
                    // collapsed in the view model.
                    this.mViewModel.IsSinglePreviewsPanelCollapsed = DoubleUtil.IsZero(this.mSinglePreviewsPanelSize);
                }
            }

            public double MultiPreviewsPanelSize
            {
                get
                {
                    return this.mMultiPreviesPanelSize;
                }
                set
                {
                    this.mMultiPreviesPanelSize = value;

                    this.mViewModel.IsMultiPreviewsPanelCollapsed = DoubleUtil.IsZero(this.mMultiPreviesPanelSize);
                }
            }

            public void SetViewModel(IPreviewsPanelMainViewModel viewModel)
            {
                this.mViewModel = viewModel;

                this.UpdatePanelsCollapsedProperties();
            }

            /// <summary>
            /// Sizes saved from a panel they filled beside the splitter, restored before the panel's
            /// first layout (the settings are published before the main window shows).
            /// </summary>
            public void Restore(double singlePreviewsPanelSize, double multiPreviewsPanelSize)
            {
                this.MultiPreviewsPanelSize = multiPreviewsPanelSize;
                this.SinglePreviewsPanelSize = singlePreviewsPanelSize;
                // Rebuilds the panel size the sizes came from: single 200 and multi 588 give 200 +
                // 588 + 12 = 800.
                this.PanelSize = singlePreviewsPanelSize + multiPreviewsPanelSize + DefaultGridSplitterSize;
            }

            /// <summary>
            /// The panel's first size: the default split, or the restored sizes adjusted to it.
            /// </summary>
            public void Initialize(double panelSize)
            {
                // Fresh start example: panel 812 leaves 800 beside the splitter, split 200 single
                // and 600 multi.
                if (DoubleUtil.IsZero(this.PanelSize))
                    this.Update(panelSize, InitialSinglePreviewsPanelSizePercentage);
                else
                    this.Adjust(panelSize);
            }

            public void Adjust(double newPanelSize)
            {
                double gap = newPanelSize - this.PanelSize;

                // A small resize, under 20, is applied entirely to the multi pane, or to the
                // single pane if the multi pane is zero, and clamped at 0. For example, panel 800
                // to 810 gives gap 10, and multi 600 becomes 610.
                if (Math.Abs(gap) < 20)
                {
                    // PanelSize is updated first, so the next gap is measured from this size.
                    this.PanelSize = newPanelSize;

                    if (DoubleUtil.IsZero(this.MultiPreviewsPanelSize) == false)
                    {
                        double mpSize = this.MultiPreviewsPanelSize + gap;
                        this.MultiPreviewsPanelSize = mpSize <= 0 ? 0 : mpSize;
                    }
                    else
                    {
                        // This branch adds the gap to the single pane, so growing the panel
                        // makes it larger even when it was at zero.
                        double spSize = this.SinglePreviewsPanelSize + gap;
                        this.SinglePreviewsPanelSize = spSize <= 0 ? 0 : spSize;
                    }
                }
                else
                {
                    // A larger change keeps the single pane's share of the old PanelSize. For
                    // example, single 200 of 800 gives 0.25; a new panel of 1012 leaves 1000,
                    // giving single 250 and multi 750.
                    var percentage = this.SinglePreviewsPanelSize / this.PanelSize;

                    this.Update(newPanelSize, percentage);
                }
            }

            private void Update(double panelSize, double singlePreviewsPanelSizePercentage)
            {
                this.PanelSize = panelSize;

                // The splitter's 12 is taken off before splitting, so the two panes and the
                // splitter add up to panelSize.
                double panelSizeReal = this.PanelSize - DefaultGridSplitterSize;

                this.SinglePreviewsPanelSize = panelSizeReal * singlePreviewsPanelSizePercentage;
                // Multi takes the remainder, so rounding in the single share never changes the
                // total.
                this.MultiPreviewsPanelSize = panelSizeReal - this.SinglePreviewsPanelSize;
            }

            /// <summary>
            /// Uses the backing fields directly, since assigning the properties would only repeat
            /// these same writes.
            /// </summary>
            private void UpdatePanelsCollapsedProperties()
            {
                this.mViewModel.IsSinglePreviewsPanelCollapsed = DoubleUtil.IsZero(this.mSinglePreviewsPanelSize);
                this.mViewModel.IsMultiPreviewsPanelCollapsed = DoubleUtil.IsZero(this.mMultiPreviesPanelSize);
            }
        }
    }
}
