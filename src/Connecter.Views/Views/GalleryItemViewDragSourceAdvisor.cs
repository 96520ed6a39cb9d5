using System;
using System.Windows;
using Connecter.Interactivity;

namespace Connecter.Views
{
    /// <summary>
    /// Drag source advisor for one gallery tile: the data and the feedback are asked of the tile
    /// (IGalleryItemView) when a drag starts, so they hold the selection of that moment.
    /// </summary>
    class GalleryItemViewDragSourceAdvisor : Freezable, IDragSourceAdvisor
    {
        private readonly IGalleryItemView mView;
        private FrameworkElement mDragSource;

        public event EventHandler DragSourceChanged;

        public GalleryItemViewDragSourceAdvisor(IGalleryItemView view)
        {
            mView = view;
        }

        public DataObject DragData
        {
            get { return mView.GetDragData(); }
        }

        /// <summary>
        /// Every assignment raises DragSourceChanged, so the behavior attaches its drag events.
        /// </summary>
        public FrameworkElement DragSource
        {
            get { return mDragSource; }
            set
            {
                mDragSource = value;
                DragSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.All; }
        }

        public bool CanStartDrag
        {
            get { return true; }
        }

        public bool IsDragFeedbackSupported
        {
            get { return true; }
        }

        public FrameworkElement DragFeedback
        {
            get { return mView.GetDragFeedbackElement(); }
        }

        public void FinishDrag(DragDropEffects resultEffects)
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GalleryItemViewDragSourceAdvisor(mView);
        }
    }
}
