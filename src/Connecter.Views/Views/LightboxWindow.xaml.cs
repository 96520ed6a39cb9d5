/*
 * A full-screen lightbox window that shows an item's previews, with a strip of thumbnails at the
 * bottom that appears when the mouse nears the lower edge. The constructor builds the template,
 * finds the footer, tooltip and whole-window grid in OnApplyTemplate, attaches drag-and-drop to
 * the strip and to the preview area, and binds the navigation commands once from the view model in
 * DataContext. Mouse moves and drag-overs update a stored position, and the footer is shown or
 * hidden by comparing that position with the window's height. Keys go first to the navigation
 * behavior, then to the view model, and an unhandled Escape closes the window. A click that starts
 * on the bare background also closes it.
 */
using Connecter.Components.Lightbox;
using Connecter.Controls;
using Connecter.Interactivity;
using Connecter.IO;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Lightbox;
using Connecter.Views.Lightbox;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for LightboxWindow.xaml
    /// </summary>
    public partial class LightboxWindow : FullScreenWindowBase
    {
        #region Dependency properties

        /// <summary>
        /// The command properties are bound one time from the view model in InitializeBindings, and
        /// each Swith... wrapper below runs one of them only when it is set and CanExecute allows
        /// it.
        /// </summary>
        public ICommand NextItemCommand
        {
            get { return (ICommand)GetValue(NextItemCommandProperty); }
            set { SetValue(NextItemCommandProperty, value); }
        }

        public ICommand PreviousItemCommand
        {
            get { return (ICommand)GetValue(PreviousItemCommandProperty); }
            set { SetValue(PreviousItemCommandProperty, value); }
        }

        public ICommand NextSameTypeItemCommand
        {
            get { return (ICommand)GetValue(NextSameTypeItemCommandProperty); }
            set { SetValue(NextSameTypeItemCommandProperty, value); }
        }

        public ICommand PreviousSameTypeItemCommand
        {
            get { return (ICommand)GetValue(PreviousSameTypeItemCommandProperty); }
            set { SetValue(PreviousSameTypeItemCommandProperty, value); }
        }

        /// <summary>
        /// Preview commands move within the current item's previews, while the item commands above
        /// move between items.
        /// </summary>
        public ICommand PreviousPreviewCommand
        {
            get { return (ICommand)GetValue(PreviousPreviewCommandProperty); }
            set { SetValue(PreviousPreviewCommandProperty, value); }
        }

        public ICommand NextPreviewCommand
        {
            get { return (ICommand)GetValue(NextPreviewCommandProperty); }
            set { SetValue(NextPreviewCommandProperty, value); }
        }

        public ICommand DeletePreviewCommand
        {
            get { return (ICommand)GetValue(DeletePreviewCommandProperty); }
            set { SetValue(DeletePreviewCommandProperty, value); }
        }

        public int ThumbnailsPerRow
        {
            get { return (int)GetValue(ThumbnailsPerRowProperty); }
            set { SetValue(ThumbnailsPerRowProperty, value); }
        }

        public double ThumbnailWidth
        {
            get { return (double)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        /// <summary>
        /// ThumbnailHeight (default 105), ThumbnailSpacing and ThumbnailsAreaMargin feed the
        /// one-time calculation of ThumbnailsAreaMaxHeight in the constructor.
        /// </summary>
        public double ThumbnailHeight
        {
            get { return (double)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }

        public double ThumbnailSpacing
        {
            get { return (double)GetValue(ThumbnailSpacingProperty); }
            set { SetValue(ThumbnailSpacingProperty, value); }
        }

        public double ThumbnailsAreaMargin
        {
            get { return (double)GetValue(ThumbnailsAreaMarginProperty); }
            set { SetValue(ThumbnailsAreaMarginProperty, value); }
        }

        /// <summary>
        /// Set once in the constructor from the thumbnail sizes; with the defaults it is 105 + 2 *
        /// (4 + 10) = 133 plus the system scroll bar height. Changing those properties later does
        /// not recompute it.
        /// </summary>
        public double ThumbnailsAreaMaxHeight
        {
            get { return (double)GetValue(ThumbnailsAreaMaxHeightProperty); }
            set { SetValue(ThumbnailsAreaMaxHeightProperty, value); }
        }

        /// <summary>
        /// Bound one way in OnApplyTemplate from the IsMouseOver of the "wholewindow" element; its
        /// change callback hides the footer when the mouse leaves that element.
        /// </summary>
        public bool IsMouseOverWholeWindow
        {
            get { return (bool)GetValue(IsMouseOverWholeWindowProperty); }
            set { SetValue(IsMouseOverWholeWindowProperty, value); }
        }

        # endregion

        # region Dependency property callbacks

        /// <summary>
        /// Static change callback required by the registration; it only casts and forwards to the
        /// instance overload.
        /// </summary>
        private static void OnIsMouseOverWholeWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LightboxWindow window = (LightboxWindow)d;
            window.OnIsMouseOverWholeWindowChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Only a change to false acts, by hiding the footer; showing it is left to mouse moves.
        /// While a thumbnail's context menu is open, the footer is left as it is.
        /// </summary>
        private void OnIsMouseOverWholeWindowChanged(bool oldValue, bool newValue)
        {
            if (mHasItemWithOpenedContextMenu)
            {
                return;
            }

            if (!newValue)
            {
                HideFooter();
            }
        }

        # endregion

        # region Constructors

        public LightboxWindow()
        {
            InitializeComponent();
            // The window's tree is its template: applied here, so the Attach methods find its parts
            // (and OnApplyTemplate the footer's elements).
            ApplyTemplate();
            // The strip (FooterArea) is one row of thumbnails with their spacing and margins and the
            // scroll bar below; its height is also the zone near the bottom that shows it.
            ThumbnailsAreaMaxHeight = ThumbnailHeight + 2 * (ThumbnailSpacing + ThumbnailsAreaMargin) + SystemParameters.HorizontalScrollBarHeight;
            // Both attach methods call GetTemplateChild, so they must run after ApplyTemplate
            // above.
            AttachThumbnailsDragDropBehavior();
            AttachCustomPreviewsDropBehavior();

            // OnLoaded detaches itself, so focus is taken only on the first Loaded.
            Loaded += OnLoaded;

            // All key presses pass through this behavior first in OnPreviewKeyDown.
            mNavigationBehavior = new LightboxNavigationBehavior(this);
            // mViewModel is readonly and can only be set here. The Initialize methods therefore
            // need DataContext to already hold an ILightboxViewModel when the window is
            // constructed; otherwise mViewModel stays null.
            if (DataContext != null)
            {
                mViewModel = DataContext as ILightboxViewModel;
                InitializeBindings();
            }
        }

        # endregion

        # region Public methods

        /// <summary>
        /// Each Initialize overload hands its source straight to the view model captured in the
        /// constructor.
        /// </summary>
        public void Initialize(FilePath filePath)
        {
            mViewModel.Initialize(filePath);
        }

        public void Initialize(BitmapFromFileData bitmapData)
        {
            mViewModel.Initialize(bitmapData);
        }
        
        public void Initialize(LightboxFilesSequence sequence)
        {
            mViewModel.Initialize(sequence);
        }

        public void Initialize(LightboxArchiveEntriesSequence sequence)
        {
            mViewModel.Initialize(sequence);
        }

        /// <summary>
        /// The view model is loaded first so that previewIndex refers to the previews of obj rather
        /// than those shown before.
        /// </summary>
        public void Initialize(IContainsPreviews obj, int previewIndex)
        {
            mViewModel.Initialize(obj);
            mViewModel.MoveCurrentPreviewTo(previewIndex);
        }

        public void Initialize(ILightboxSequence sequence, int previewIndex)
        {
            mViewModel.Initialize(sequence);
            mViewModel.MoveCurrentPreviewTo(previewIndex);
        }

        #endregion

        # region Browsing support

        /// <summary>
        /// When the command is missing or disabled, the call does nothing and raises no error; the
        /// five wrappers below follow the same rule.
        /// </summary>
        internal void SwithToNextPreview()
        {
            if (NextPreviewCommand != null && NextPreviewCommand.CanExecute(null))
            {
                NextPreviewCommand.Execute(null);
            }
        }
        
        internal void SwithToPreviousPreview()
        {
            if (PreviousPreviewCommand != null && PreviousPreviewCommand.CanExecute(null))
            {
                PreviousPreviewCommand.Execute(null);
            }
        }

        internal void SwithToNextItem()
        {
            if (NextItemCommand != null && NextItemCommand.CanExecute(null))
            {
                NextItemCommand.Execute(null);
            }
        }

        internal void SwitchToPreviousItem()
        {
            if (PreviousItemCommand != null && PreviousItemCommand.CanExecute(null))
            {
                PreviousItemCommand.Execute(null);
            }
        }

        internal void SwithToNextItemFromTheSameType()
        {
            if (NextSameTypeItemCommand != null && NextSameTypeItemCommand.CanExecute(null))
            {
                NextSameTypeItemCommand.Execute(null);
            }
        }

        internal void SwithToPreviousItemFromTheSameType()
        {
            if (PreviousSameTypeItemCommand != null && PreviousSameTypeItemCommand.CanExecute(null))
            {
                PreviousSameTypeItemCommand.Execute(null);
            }
        }

        # endregion


        /// <summary>
        /// Unsubscribes before focusing so that a later Loaded on the same window does not steal
        /// focus again.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            Focus();            
        }

        /// <summary>
        /// The Source is the DataContext object as it is at this moment, and OneTime reads each
        /// command once. Replacing DataContext or a command on the view model later does not update
        /// these properties.
        /// </summary>
        private void InitializeBindings()
        {
            SetBinding(PreviousPreviewCommandProperty, new Binding("PreviousPreviewCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(NextPreviewCommandProperty, new Binding("NextPreviewCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(NextItemCommandProperty, new Binding("NextItemCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(PreviousItemCommandProperty, new Binding("PreviousItemCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(NextSameTypeItemCommandProperty, new Binding("NextSameTypeItemCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(PreviousSameTypeItemCommandProperty, new Binding("PreviousSameTypeItemCommand") { Source = DataContext, Mode = BindingMode.OneTime });
            SetBinding(DeletePreviewCommandProperty, new Binding("DeletePreviewCommand") { Source = DataContext, Mode = BindingMode.OneTime });
        }

        /// <summary>
        /// The menu opens only when the view model allows it and returns data. The event is marked
        /// handled only in that case, so in every other case it continues to route.
        /// </summary>
        private void OpenItemsContextMenu(MouseButtonEventArgs e)
        {
            ILightboxViewModel viewModel = DataContext as ILightboxViewModel;
            if (viewModel != null && viewModel.CanOpenAssetContextMenu)
            {
                ItemsContextMenuCommandsData data = viewModel.GetContextMenuCommandsData(ItemsContextMenuCommandExecutionContext.ContextMenu);
                if (data != null)
                {
                    ItemsContextMenu.Open(this, data);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only opacity changes, so the footer keeps its layout space. The flag skips repeated sets
        /// during continuous mouse moves.
        /// </summary>
        private void ShowFooter()
        {
            if (mIsFooterVisible)
            {
                return;
            }
            
            mIsFooterVisible = true;
            mFooterArea.Opacity = 1;
        }

        /// <summary>
        /// Mirror of ShowFooter: the footer is faded out by opacity, and the flag avoids redundant
        /// sets.
        /// </summary>
        private void HideFooter()
        {
            if (!mIsFooterVisible)
            {
                return;
            }

            mIsFooterVisible = false;
            mFooterArea.Opacity = 0;
        }

        private void RecalculateFootervisibility()
        {
            if (mHasItemWithOpenedContextMenu)
            {
                return;
            }
                
            // This is the distance of the mouse from the window's bottom edge. For example, with
            // ActualHeight 900 and Y 800, distance is 100; a footer Height of 150 shows the strip,
            // and a visible tooltip of Height 40 raises the threshold to 190.
            double distance = ActualHeight - mCurrentMousePosition.Y;
            // The two predicates are exact opposites, so for a given distance exactly one branch
            // runs; a distance equal to the threshold counts as showing.
            if (ShouldShowFooter(distance))
            {
                ShowFooter();
            }
            else if (ShouldCloseFooter(distance))
            {
                HideFooter();
            }
        }

        // show - checks delata from ActualHeight
        private bool ShouldShowFooter(double delta)
        {
            // A visible tooltip sits above the footer, so its height extends the zone that reveals
            // the strip.
            return
                mTooltipArea.Visibility == Visibility.Visible
                    ? (delta <= mFooterArea.Height + mTooltipArea.Height)
                    : (delta <= mFooterArea.Height);
        }

        // hide - checks delatu from footer height
        private bool ShouldCloseFooter(double delta)
        {
            // Uses the same threshold as ShouldShowFooter with the opposite comparison, so there
            // is no dead band between showing and hiding.
            return
                mTooltipArea.Visibility == Visibility.Visible
                    ? (delta > mFooterArea.Height + mTooltipArea.Height)
                    : (delta > mFooterArea.Height);
        }

        /// <summary>
        /// Every tracked mouse or drag position is re-evaluated at once against the current window
        /// height.
        /// </summary>
        private void UpdateMousePosition(Point position)
        {
            mCurrentMousePosition = position;
            RecalculateFootervisibility();
        }

        /// <summary>
        /// Marks the command handled so that it does not route further, then closes this window.
        /// </summary>
        protected override void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }
        
        /// <summary>
        /// Focus is requested again on each activation, not just on first load, so that keys keep
        /// reaching OnPreviewKeyDown.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            FocusWithDelay();
        }
        
        /// <summary>
        /// Drag operations raise drag events instead of mouse moves, so tracking them lets the
        /// strip appear while something is dragged toward the bottom.
        /// </summary>
        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);
            UpdateMousePosition(e.GetPosition(this));            
        }        

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            UpdateMousePosition(e.GetPosition(this));            
        }

        /// <summary>
        /// The flag is reset on every left press. It is true only when the press lands directly on
        /// the background grid, not on an image or control inside it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            mShouldCloseLightbox = object.ReferenceEquals(e.OriginalSource, mWholeWindowGrid);            
        }

        /// <summary>
        /// Closes on release only after a press that began on the bare background, so clicks on
        /// content never close the window.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (mShouldCloseLightbox)
            {
                Close();
            }
        }

        /// <summary>
        /// The order decides who wins a key: the navigation behavior, then the view model, and
        /// Escape closes only when neither has handled it.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            bool handled = mNavigationBehavior.Navigate(e);

            if (handled)
            {
                e.Handled = true;
            }
            else
            {
                ILightboxViewModel viewModel = DataContext as ILightboxViewModel;
                if (viewModel != null)
                {
                    e.Handled = viewModel.OnKeyDown(e);
                }
            }

            // If the view model handles Escape, the window stays open.
            if (!e.Handled && e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Right-clicks over the strip are left to the thumbnails' own context menus, and the item
        /// menu opens only elsewhere.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (mFooterArea.IsMouseOver)
            {
                return;
            }            
            OpenItemsContextMenu(e);            
        }

        /// <summary>
        /// While this flag is set, RecalculateFootervisibility and the mouse-leave callback leave
        /// the footer unchanged.
        /// </summary>
        private void OnThumbnailContextMenuOpeningEventHandler(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            mHasItemWithOpenedContextMenu = true;
        }

        private void OnThumbnailContextMenuClosingEventHandler(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            mHasItemWithOpenedContextMenu = false;
        }

        /// <summary>
        /// The strip takes the thumbnails dragged along it: over another thumbnail the view
        /// model's DragOverCommand swaps the two (ItemsControlDragDropBehavior hands it the
        /// thumbnail under the mouse), the drop stores the dragged preview's new index.
        /// </summary>
        private void AttachThumbnailsDragDropBehavior()
        {
            // The template was applied in the constructor before this call, so the named parts
            // exist here.
            var thumbnailsList = (ListBox)GetTemplateChild("ThumbnailsList");
            var dropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(thumbnailsList);

            var dragDropBehavior = new ItemsControlDragDropBehavior { ItemsControl = thumbnailsList, DropTargetAdvisor = dropTargetAdvisor };
            // The path goes through the list's DataContext, so the binding follows that
            // DataContext if it changes.
            BindingOperations.SetBinding(dragDropBehavior, ItemsControlDragDropBehavior.DragOverProperty, new Binding("DataContext.DragOverCommand") { Source = thumbnailsList });
            Interaction.GetBehaviors(thumbnailsList).Add(dragDropBehavior);
        }

        /// <summary>
        /// Images dropped on the shown preview become the item's custom previews: the drop commands
        /// of AddCustomPreviewsCommand (the Add Custom Preview button's DataContext), which take only
        /// image files while the item accepts previews. The target leaves out the strip, whose own
        /// drop target moves thumbnails (an outer one would take the strip's drag-leave).
        /// </summary>
        private void AttachCustomPreviewsDropBehavior()
        {
            var dropTargetAdvisor = DropTargetAdvisor.ForDataContextOf((FrameworkElement)GetTemplateChild("AddCustomPreviewsButton"));
            Interaction.GetBehaviors(GetTemplateChild("LightboxContent")).Add(new DragDropBehavior { DropTargetAdvisor = dropTargetAdvisor });
        }

        /// <summary>
        /// A thumbnail drags its DragData (null where its preview can't be moved, and then no drag
        /// starts).
        /// </summary>
        private void OnThumbnailLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var behaviors = Interaction.GetBehaviors(element);
            // Loaded can fire more than once for the same element; this check stops a second
            // behavior from being added.
            if (behaviors.OfType<DragDropBehavior>().Any())
                return;

            var dragSourceAdvisor = new DragSourceAdvisor();
            // Bound through the element's DataContext, so DragData follows whatever item the
            // element currently shows.
            BindingOperations.SetBinding(dragSourceAdvisor, DragSourceAdvisor.DragDataProperty, new Binding("DataContext.DragData") { Source = element });
            behaviors.Add(new DragDropBehavior(() => dragSourceAdvisor.DragData != null, DropEventsPropagationMode.Default) { DragSourceAdvisor = dragSourceAdvisor });
        }

        /// <summary>
        /// Stores the three named elements that the footer logic and close-on-click depend on. If
        /// one is missing from the template, its field stays null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Name matching is exact and case-sensitive, and the scan stops early once all three
            // fields are filled.
            foreach(FrameworkElement element in this.EnumerateFrameworkElementChildren())
            {
                if (String.Equals(element.Name, "FooterArea"))
                {
                    mFooterArea = element;
                }
                else if (String.Equals(element.Name, "wholewindow"))
                {
                    mWholeWindowGrid = element;
                    // The binding is made as soon as the grid is found, so IsMouseOverWholeWindow
                    // tracks it from then on.
                    BindingOperations.SetBinding(this, IsMouseOverWholeWindowProperty, new Binding("IsMouseOver") { Source = mWholeWindowGrid, Mode = BindingMode.OneWay });
                }
                else if (String.Equals(element.Name, "LightboxTooltip"))
                {
                    mTooltipArea = element;
                }

                if (mFooterArea != null && mTooltipArea != null && mWholeWindowGrid != null)
                {
                    break;
                }
            }
        }

        # region Data members
               
        /// <summary>
        /// These are assigned only in the constructor; mNavigationBehavior is always set, while
        /// mViewModel is set only when DataContext was present.
        /// </summary>
        private readonly ILightboxViewModel mViewModel;
        private readonly ILightboxNavigationBehavior mNavigationBehavior;

        /// <summary>
        /// These fields are filled by OnApplyTemplate and used for the footer's opacity, the
        /// tooltip's height and the background-click test.
        /// </summary>
        private FrameworkElement mFooterArea;
        private FrameworkElement mTooltipArea;
        private FrameworkElement mWholeWindowGrid;

        /// <summary>
        /// State shared between mouse handlers: the close flag links press to release, and the
        /// position links move events to the footer check.
        /// </summary>
        private bool mShouldCloseLightbox = false;
        private Point mCurrentMousePosition = new Point();
        private bool mIsFooterVisible = false;
        private bool mHasItemWithOpenedContextMenu = false;

        # endregion

        # region Dependency property registration

        public static readonly DependencyProperty NextItemCommandProperty = DependencyProperty.Register("NextItemCommand", typeof(ICommand), typeof(LightboxWindow));
        public static readonly DependencyProperty PreviousItemCommandProperty = DependencyProperty.Register("PreviousItemCommand", typeof(ICommand), typeof(LightboxWindow));

        public static readonly DependencyProperty NextSameTypeItemCommandProperty = DependencyProperty.Register("NextSameTypeItemCommand", typeof(ICommand), typeof(LightboxWindow));
        public static readonly DependencyProperty PreviousSameTypeItemCommandProperty = DependencyProperty.Register("PreviousSameTypeItemCommand", typeof(ICommand), typeof(LightboxWindow));

        public static readonly DependencyProperty PreviousPreviewCommandProperty = DependencyProperty.Register("PreviousPreviewCommand", typeof(ICommand), typeof(LightboxWindow));
        public static readonly DependencyProperty NextPreviewCommandProperty = DependencyProperty.Register("NextPreviewCommand", typeof(ICommand), typeof(LightboxWindow));

        public static readonly DependencyProperty DeletePreviewCommandProperty = DependencyProperty.Register("DeletePreviewCommand", typeof(ICommand), typeof(LightboxWindow));

        /// <summary>
        /// The defaults here are 6 per row and a thumbnail of 140 by 105 with spacing 4; the area
        /// margin below defaults to 10.
        /// </summary>
        public static readonly DependencyProperty ThumbnailsPerRowProperty = DependencyProperty.Register("ThumbnailsPerRow", typeof(int), typeof(LightboxWindow), new PropertyMetadata(6));
        public static readonly DependencyProperty ThumbnailWidthProperty = DependencyProperty.Register("ThumbnailWidth", typeof(double), typeof(LightboxWindow), new PropertyMetadata(140d));
        public static readonly DependencyProperty ThumbnailHeightProperty = DependencyProperty.Register("ThumbnailHeight", typeof(double), typeof(LightboxWindow), new PropertyMetadata(105d));
        public static readonly DependencyProperty ThumbnailSpacingProperty = DependencyProperty.Register("ThumbnailSpacing", typeof(double), typeof(LightboxWindow), new PropertyMetadata(4d));

        public static readonly DependencyProperty ThumbnailsAreaMarginProperty = DependencyProperty.Register("ThumbnailsAreaMargin", typeof(double), typeof(LightboxWindow), new PropertyMetadata(10d));
        /// <summary>
        /// The default of 0 is replaced in the constructor by the computed strip height.
        /// </summary>
        public static readonly DependencyProperty ThumbnailsAreaMaxHeightProperty = DependencyProperty.Register("ThumbnailsAreaMaxHeight", typeof(double), typeof(LightboxWindow), new PropertyMetadata(0d));


        /// <summary>
        /// This is the only registration with a change callback, which drives hiding the footer on
        /// mouse leave.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverWholeWindowProperty = DependencyProperty.Register("IsMouseOverWholeWindow", typeof(bool), typeof(LightboxWindow), new PropertyMetadata(false, new PropertyChangedCallback(OnIsMouseOverWholeWindowChanged)));

        # endregion
    }
}
