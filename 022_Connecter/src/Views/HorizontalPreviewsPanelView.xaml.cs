using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The previews panel under the items area: its single-previews and multi-previews panes are
    /// split along the width by a <see cref="PreviewsPanelHorizontalLayoutManager"/>, whose
    /// layout the main area saves and restores with the previews panel settings.
    /// </summary>
    public partial class HorizontalPreviewsPanelView : UserControl
    {
        public static readonly DependencyProperty HasAvailableTabsForSinglePreviewsPanelProperty =
            DependencyProperty.Register("HasAvailableTabsForSinglePreviewsPanel", typeof(bool), typeof(HorizontalPreviewsPanelView),
                                        new PropertyMetadata(false, (d, e) => ((HorizontalPreviewsPanelView)d).mLayoutManager.HasAvailableTabsForSinglePreviewsPanel = (bool)e.NewValue));

        public static readonly DependencyProperty HasAvailableTabsForMultiPreviewsPanelProperty =
            DependencyProperty.Register("HasAvailableTabsForMultiPreviewsPanel", typeof(bool), typeof(HorizontalPreviewsPanelView),
                                        new PropertyMetadata(false, (d, e) => ((HorizontalPreviewsPanelView)d).mLayoutManager.HasAvailableTabsForMultiPreviewsPanel = (bool)e.NewValue));

        private readonly PreviewsPanelHorizontalLayoutManager mLayoutManager;

        public HorizontalPreviewsPanelView()
        {
            mLayoutManager = new PreviewsPanelHorizontalLayoutManager();
            DataContextChanged += OnDataContextChangedEventHandler;
            IsVisibleChanged += OnIsVisibleChangedEventHandler;

            InitializeComponent();

            LayoutGrid.DataContext = mLayoutManager;
            // The view model tells which panes have tabs to show; the layout manager sizes them.
            SetBinding(HasAvailableTabsForSinglePreviewsPanelProperty, new Binding("HasAvailableTabsForSinglePreviewsPanel"));
            SetBinding(HasAvailableTabsForMultiPreviewsPanelProperty, new Binding("HasAvailableTabsForMultiPreviewsPanel"));
        }

        public bool HasAvailableTabsForSinglePreviewsPanel
        {
            get { return (bool)GetValue(HasAvailableTabsForSinglePreviewsPanelProperty); }
            set { SetValue(HasAvailableTabsForSinglePreviewsPanelProperty, value); }
        }

        public bool HasAvailableTabsForMultiPreviewsPanel
        {
            get { return (bool)GetValue(HasAvailableTabsForMultiPreviewsPanelProperty); }
            set { SetValue(HasAvailableTabsForMultiPreviewsPanelProperty, value); }
        }

        public void RestoreLayout(PreviewsPanelLayoutData layoutData)
        {
            mLayoutManager.RestoreLayout(layoutData);
        }

        public PreviewsPanelLayoutData GetLayout()
        {
            return mLayoutManager.GetLayout();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            mLayoutManager.SizeChanged(sizeInfo);
        }

        /// <summary>
        /// The previews panel view model (horizontal, IsVertical false) starts its sessions only
        /// while UIState says the horizontal panel is shown.
        /// </summary>
        private void OnIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIState.Instance.IsHrizontalPreviewsPanelVisible = (bool)e.NewValue;
        }

        private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as IPreviewsPanelMainViewModel;
            if (viewModel == null)
                return;

            mLayoutManager.SetViewModel(viewModel);
        }
    }
}
