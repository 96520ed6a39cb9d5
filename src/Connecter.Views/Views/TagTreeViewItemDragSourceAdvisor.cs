/*
 * Drag-source advisor for one tag item; it reads everything from the tag view model it was created
 * with. It takes the drag payload and the permission to start from that view model, and it allows
 * every drag effect. On request it builds a small feedback element of icon plus tag name. Setting
 * DragSource raises DragSourceChanged, which the drag behavior listens to in order to rewire its
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Connecter.Interactivity;
using Connecter.ViewModels;

namespace Connecter.Views
{
    class TagTreeViewItemDragSourceAdvisor : Freezable, IDragSourceAdvisor
    {
        #region Private Fields

        /// <summary>
        /// Looked up once for the type, in the static constructor; if the resource is missing it is
        /// null, and the feedback grid has no background.
        /// </summary>
        private static readonly Brush msDropFeedbackBackgroundBrush;

        private readonly ITagTreeNodeViewModel mTagVM;

        private FrameworkElement mDragSource;
        #endregion

        #region Constructor
        static TagTreeViewItemDragSourceAdvisor()
        {
            msDropFeedbackBackgroundBrush = Application.Current.TryFindResource("GeneralDropFeedbackViewBackgroundBrush") as Brush;
        }

        public TagTreeViewItemDragSourceAdvisor(ITagTreeNodeViewModel tagVM)
        {
            mTagVM = tagVM;
        }
        #endregion

        #region IDragSourceAdvisor

        /// <summary>
        /// Calls the view model on every read; nothing is cached here.
        /// </summary>
        public DataObject DragData => mTagVM.GetDataObject();

        public FrameworkElement DragSource
        {
            get
            {
                return mDragSource;
            }
            // Raises DragSourceChanged on every set, including a set to the same value or to null.
            set
            {
                mDragSource = value;
                RaiseDragSourceChanged();
            }
        }

        public DragDropEffects SupportedEffects => DragDropEffects.All;

        public bool IsDragFeedbackSupported => true;

        public FrameworkElement DragFeedback => GetDragFeedbackElement();

        /// <summary>
        /// Both the view model's general drag support and its current CanStartDrag must be true.
        /// </summary>
        public bool CanStartDrag => mTagVM.SupportsDrag && mTagVM.CanStartDrag;

        // Event

        public event EventHandler DragSourceChanged;
        #endregion

        #region Public method
        public void FinishDrag(DragDropEffects resultEffects)
        {
        }
        #endregion

        #region Override
        /// <summary>
        /// A Freezable clone starts from a new instance tied to the same view model.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new TagTreeViewItemDragSourceAdvisor(mTagVM);
        }
        #endregion

        #region Private Method

        /// <summary>
        /// With several tags selected, the feedback text is empty and only the icon remains.
        /// </summary>
        private FrameworkElement GetDragFeedbackElement()
        {
            if (mTagVM.HasMultipleSelectedTags)
            {
                return CreateDragFeedbackElement(string.Empty);
            }
            return CreateDragFeedbackElement(mTagVM.Tag.Name);
        }

        /// <summary>
        /// A Grid overlays the icon and the text in one cell. The 12-pixel icon sits at left margin
        /// 10 and ends at 22; the text starts at margin 27, which leaves a 5-pixel gap. The whole
        /// grid is inset 15 pixels from the left.
        /// </summary>
        private FrameworkElement CreateDragFeedbackElement(string tagText)
        {
            var tagIcon = new Path()
            {
                Data = mTagVM.IconGeometry,
                Width = 12,
                Height = 12,
                Fill = mTagVM.IconBrush,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 2, 0, 2),
            };

            var tagTextBox = new TextBlock()
            {
                Text = tagText,
                FontSize = 11,
                Margin = new Thickness(27, 2, 10, 2),
                Foreground = Brushes.LightGray,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            var result = new Grid()
            {
                Margin = new Thickness(15, 0, 0, 0),
                Background = msDropFeedbackBackgroundBrush
            };

            result.Children.Add(tagIcon);
            result.Children.Add(tagTextBox);
            return result;
        }

        private void RaiseDragSourceChanged()
        {
            var handler = this.DragSourceChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
