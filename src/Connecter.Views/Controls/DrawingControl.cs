using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Components.Feedback;
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.ViewModels;

namespace Connecter.Controls
{
    /// <summary>
    /// Surface laid over the shown feedback image or video frame. It draws the markups of the
    /// current context's comments and of the comment being written, and draws a new markup of
    /// the chosen type with the mouse, which it adds to the comment being written. With no markup
    /// type, a click on a markup selects its comment. Markups are kept in the units of the shown
    /// content (ContentSize) and scaled to the control's size. It carries the feedback view model
    /// the markups belong to; disposing the control disposes that view model.
    /// </summary>
    public class DrawingControl : Canvas, IDisposable
    {
        private readonly List<FeedbackCommentViewModel> mHookedComments = new List<FeedbackCommentViewModel>();
        private FeedbackContextsMainViewModel mFeedbackContextsMainViewModel;
        private ICreateMarkupOperation mOperation = new CreateNullMarkupOperation();
        private DrawMarkupSettings mMarkupSettings;
        private Size mContentSize = Size.Empty;
        private Point mStartPoint;

        public DrawingControl()
        {
            // A background makes the whole surface take the mouse.
            Background = Brushes.Transparent;
            ClipToBounds = true;
        }

        /// <summary>
        /// Starts the feedback session this surface draws for a feedback tool (image, video, 3D):
        /// the feedback view model takes the services the tool has, the rest come from the
        /// application's container.
        /// </summary>
        public FeedbackContextsMainViewModel StartFeedbackSession(IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IPreviewsGenerator previewsGenerator)
        {
            FeedbackContextsMainViewModel = new FeedbackContextsMainViewModel(
                CompositionCore.Get<IItemsManager>(),
                messageDialog,
                itemTypeSystem,
                previewsGenerator,
                CompositionCore.Get<IDispatcherService>(),
                CompositionCore.Get<IFileBrowserDialog>(),
                CompositionCore.Get<IFeedbackLocalStorage>(),
                CompositionCore.Get<ITeamworkModuleState>(),
                CompositionCore.Get<IPopupNotificationsQueue>(),
                CompositionCore.Get<ICataloguedItemsContainer>(),
                CompositionCore.Get<IItemsFeedbackManager>(),
                CompositionCore.Get<IItemVersionsFeedbackManager>(),
                CompositionCore.Get<ILightboxPresenterService>());
            return FeedbackContextsMainViewModel;
        }

        public FeedbackContextsMainViewModel FeedbackContextsMainViewModel
        {
            get { return mFeedbackContextsMainViewModel; }
            set
            {
                if (mFeedbackContextsMainViewModel != null)
                {
                    mFeedbackContextsMainViewModel.PropertyChanged -= OnFeedbackViewModelPropertyChangedEventHandler;
                    mFeedbackContextsMainViewModel.FeedbackCommentsViewModel.PropertyChanged -= OnFeedbackViewModelPropertyChangedEventHandler;
                    mFeedbackContextsMainViewModel.FeedbackCommentsViewModel.CurrentContextComments.CollectionChanged -= OnCommentsChangedEventHandler;
                }

                mFeedbackContextsMainViewModel = value;

                if (mFeedbackContextsMainViewModel != null)
                {
                    mFeedbackContextsMainViewModel.PropertyChanged += OnFeedbackViewModelPropertyChangedEventHandler;
                    mFeedbackContextsMainViewModel.FeedbackCommentsViewModel.PropertyChanged += OnFeedbackViewModelPropertyChangedEventHandler;
                    mFeedbackContextsMainViewModel.FeedbackCommentsViewModel.CurrentContextComments.CollectionChanged += OnCommentsChangedEventHandler;
                }

                HookComments();
            }
        }

        /// <summary>
        /// Size of the shown image or frame; empty while none is shown, and then nothing is drawn.
        /// </summary>
        public Size ContentSize
        {
            get { return mContentSize; }
            set
            {
                mContentSize = value;
                FinishOperation();
            }
        }

        /// <summary>
        /// Type of the markups the mouse draws; None selects comments by their markups.
        /// </summary>
        public MarkupType MarkupType
        {
            get { return mOperation.MarkupType; }
            set
            {
                mOperation.MarkupCreated -= OnMarkupCreatedEventHandler;
                mOperation = CreateOperation(value);
                mOperation.MarkupCreated += OnMarkupCreatedEventHandler;
                InvalidateVisual();
            }
        }

        private FeedbackCommentsViewModel Comments
        {
            get { return mFeedbackContextsMainViewModel.FeedbackCommentsViewModel; }
        }

        private bool CanDraw
        {
            get { return mFeedbackContextsMainViewModel != null && !mContentSize.IsEmpty && mContentSize.Width > 0 && ActualWidth > 0; }
        }

        private double Zoom
        {
            get { return ActualWidth / mContentSize.Width; }
        }

        private Rect DrawingBounds
        {
            get { return new Rect(mContentSize); }
        }

        /// <summary>
        /// The line width and colours kept in the feedback settings.
        /// </summary>
        private DrawMarkupSettings MarkupSettings
        {
            get
            {
                if (mMarkupSettings == null)
                {
                    mMarkupSettings = CompositionCore.Get<IFeedbackSettingsProvider>().FeedbackSettings.DrawMarkupSettings ?? new DrawMarkupSettings();
                }
                return mMarkupSettings;
            }
        }

        public void Dispose()
        {
            if (FeedbackContextsMainViewModel != null)
            {
                var feedbackContextsMainViewModel = FeedbackContextsMainViewModel;
                FeedbackContextsMainViewModel = null;
                feedbackContextsMainViewModel.Dispose();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (!CanDraw)
            {
                return;
            }

            var zoom = Zoom;
            drawingContext.PushTransform(new ScaleTransform(zoom, zoom));
            // Oldest first, so newer markups are drawn over older ones.
            foreach (var markup in Comments.EnumerateCurrentCommentsWithNewCommentMarkupsInReverse().Reverse())
            {
                markup.Draw(drawingContext, zoom);
            }
            if (mOperation.CurrentMarkup != null)
            {
                mOperation.CurrentMarkup.Draw(drawingContext, zoom);
            }
            drawingContext.Pop();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!CanDraw)
            {
                return;
            }

            var point = ToContentPoint(e);
            if (mOperation.MarkupType == MarkupType.None)
            {
                SelectCommentWithMarkupAt(point);
                return;
            }

            if (e.ClickCount == 2)
            {
                mOperation.MouseDoubleClick();
            }
            else
            {
                mStartPoint = point;
                CaptureMouse();
                mOperation.MouseLeftButtonDown(MarkupSettings, point);
            }
            e.Handled = true;
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!CanDraw || mOperation.CurrentMarkup == null)
            {
                return;
            }

            mOperation.MouseMove(mStartPoint, ToContentPoint(e), Zoom, GetDrawingMode(), DrawingBounds, e.LeftButton);
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            mOperation.MouseLeftButtonUp();
            InvalidateVisual();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            mOperation.MouseRightButtonUp();
            InvalidateVisual();
        }

        private static ICreateMarkupOperation CreateOperation(MarkupType markupType)
        {
            switch (markupType)
            {
                case MarkupType.Line:
                    return new CreateLineMarkupOperation();
                case MarkupType.Rectangle:
                    return new CreateRectangleMarkupOperation();
                case MarkupType.Ellipse:
                    return new CreateEllipseMarkupOperation();
                case MarkupType.FreeForm:
                    return new CreateFreeFormMarkupOperation();
                case MarkupType.Arrow:
                    return new CreateArrowMarkupOperation();
                case MarkupType.SquareMarker:
                    return new CreateSquareMarkerMarkupOperation();
                case MarkupType.Polyline:
                    return new CreatePolylineMarkupOperation();
                default:
                    return new CreateNullMarkupOperation();
            }
        }

        /// <summary>
        /// Shift keeps the sides equal, Ctrl draws out from the start point.
        /// </summary>
        private static DrawingMode GetDrawingMode()
        {
            bool equalize = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool centralize = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (equalize && centralize)
            {
                return DrawingMode.CenteredEqualization;
            }
            if (equalize)
            {
                return DrawingMode.Equalization;
            }
            return centralize ? DrawingMode.Centralization : DrawingMode.Normal;
        }

        private Point ToContentPoint(MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            var zoom = Zoom;
            return new Point(position.X / zoom, position.Y / zoom);
        }

        /// <summary>
        /// The newest markup under the point wins; the comment being written is left as it is.
        /// </summary>
        private void SelectCommentWithMarkupAt(Point point)
        {
            var markup = Comments.EnumerateCurrentCommentsWithNewCommentMarkupsInReverse().FirstOrDefault(m => m.Contain(point, Zoom));
            if (markup == null)
            {
                return;
            }

            var comment = Comments.FindCommentWithMarkupInCurrentCommentsOrNewComment(markup);
            if (comment != null && !ReferenceEquals(comment, Comments.NewComment))
            {
                comment.IsSelected = true;
            }
        }

        /// <summary>
        /// A markup too small to keep is dropped. The square marker reports one on every release,
        /// with none when no press started it (the second click of a double click).
        /// </summary>
        private void OnMarkupCreatedEventHandler(object sender, MarkupCreatedEventArgs e)
        {
            FinishOperation();
            if (mFeedbackContextsMainViewModel != null && e.VisualMarkup != null && e.VisualMarkup.IsAvailableToSave())
            {
                Comments.NewComment.AddMarkup(e.VisualMarkup);
            }
        }

        private void FinishOperation()
        {
            mOperation.CreateOperationFinished();
            InvalidateVisual();
        }

        /// <summary>
        /// Redraws when the current context's comments, the comment being written, their markups
        /// or their selection change.
        /// </summary>
        private void HookComments()
        {
            foreach (var comment in mHookedComments)
            {
                comment.PropertyChanged -= OnRedrawEventHandler;
                comment.Markups.CollectionChanged -= OnRedrawEventHandler;
            }
            mHookedComments.Clear();

            if (mFeedbackContextsMainViewModel != null)
            {
                mHookedComments.AddRange(Comments.EnumerateCurrentCommentsWithNewComment());
                foreach (var comment in mHookedComments)
                {
                    comment.PropertyChanged += OnRedrawEventHandler;
                    comment.Markups.CollectionChanged += OnRedrawEventHandler;
                }
            }

            InvalidateVisual();
        }

        private void OnFeedbackViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentContext")
            {
                FinishOperation();
            }
            if (e.PropertyName == "CurrentContext" || e.PropertyName == "NewComment")
            {
                HookComments();
            }
        }

        private void OnCommentsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            HookComments();
        }

        private void OnRedrawEventHandler(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }
}
