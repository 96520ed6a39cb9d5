/*
 * Keeps the drag-side settings of a drag and drop operation as dependency properties: the source
 * element, the DataObject to drag, the allowed effects, an optional feedback element, and flags
 * for feedback and for starting a drag. Any effective change of DragSource runs the static
 * metadata callback. That callback forwards to the virtual OnDragSourceChanged, which raises
 * DragSourceChanged. The drag/drop behaviors subscribe to that event so they can move their event
 * handlers onto the new element. Deriving from Freezable obliges the class to supply
 * CreateInstanceCore for cloning.
 */
using System;
using System.Windows;
using DragDropEffects = System.Windows.DragDropEffects;
using System.Windows.Controls;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;

namespace Connecter.Interactivity
{
    /// <summary>
    /// Holds the drag source information used by a drag/drop behavior:
    /// the source element, the dragged data, the supported effects and
    /// the drag feedback.
    /// </summary>
    public class DragSourceAdvisor : Freezable, IDragSourceAdvisor
    {
        #region Events

        /// <summary>
        /// Event that gets raised when the DragSource changes.
        /// </summary>
        public event EventHandler DragSourceChanged;

        #endregion Events

        #region Constructors

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// DragSource, the element that the behavior will be attached to.
        /// </summary>
        public FrameworkElement DragSource
        {
            get { return (FrameworkElement)this.GetValue(DragSourceProperty); }
            set { this.SetValue(DragSourceProperty, value); }
        }

        /// <summary>
        /// DragSource Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragSourceProperty =
            DependencyProperty.Register(nameof(DragSource),
                                        typeof(FrameworkElement),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata(OnDragSourceChanged));

        /// <summary>
        /// Registered as the DragSource property-changed callback; WPF calls it after the effective
        /// value changes, not when the same value is set again, and it hands off to the instance
        /// method so subclasses can override the notification.
        /// </summary>
        private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as DragSourceAdvisor;
            obj.OnDragSourceChanged();
        }

        /// <summary>
        /// DataObject being dragged.
        /// </summary>
        public DataObject DragData
        {
            // No default is registered, so this stays null until a DataObject is assigned or
            // bound.
            get { return (DataObject)this.GetValue(DragDataProperty); }
            set { this.SetValue(DragDataProperty, value); }
        }

        /// <summary>
        /// DragData Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragDataProperty =
            DependencyProperty.Register(nameof(DragData),
                                        typeof(DataObject),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata());

        /// <summary>
        /// SupportedEffects of drag/drop operation.
        /// </summary>
        public DragDropEffects SupportedEffects
        {
            // Reads DragDropEffects.All, the registered default, until another value is set, so
            // every effect is allowed unless narrowed.
            get { return (DragDropEffects)this.GetValue(SupportedEffectsProperty); }
            set { this.SetValue(SupportedEffectsProperty, value); }
        }

        /// <summary>
        /// SupportedEffects Dependency Property
        /// </summary>
        public static readonly DependencyProperty SupportedEffectsProperty =
            DependencyProperty.Register(nameof(SupportedEffects),
                                        typeof(DragDropEffects),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata(DragDropEffects.All));

        /// <summary>
        /// IsDragFeedbacKSupported.
        /// </summary>
        public bool IsDragFeedbackSupported
        {
            // The metadata gives no default, so this reads false, the default of bool, until set.
            get { return (bool)this.GetValue(IsDragFeedbackSupportedProperty); }
            set { this.SetValue(IsDragFeedbackSupportedProperty, value); }
        }

        /// <summary>
        /// IsDragFeedbacKSupported Dependency Property.
        /// </summary>
        public static readonly DependencyProperty IsDragFeedbackSupportedProperty =
            DependencyProperty.Register(nameof(IsDragFeedbackSupported),
                                        typeof(bool),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata());

        /// <summary>
        /// DragFeedback.
        /// </summary>
        public FrameworkElement DragFeedback
        {
            // Null unless a feedback element is assigned; no default is registered.
            get { return (FrameworkElement)this.GetValue(DragFeedbackProperty); }
            set { this.SetValue(DragFeedbackProperty, value); }
        }

        /// <summary>
        /// DragFeedback Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DragFeedbackProperty =
            DependencyProperty.Register(nameof(DragFeedback),
                                        typeof(FrameworkElement),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata());

        /// <summary>
        /// CanStartDrag.
        /// </summary>
        public bool CanStartDrag
        {
            // Reads true, from its registered default, until it is set to false or bound to
            // another value.
            get { return (bool)this.GetValue(CanStartDragProperty); }
            set { this.SetValue(CanStartDragProperty, value); }
        }

        /// <summary>
        /// CanStartDrag Dependency Property
        /// </summary>
        public static readonly DependencyProperty CanStartDragProperty =
            DependencyProperty.Register(nameof(CanStartDrag),
                                        typeof(bool),
                                        typeof(DragSourceAdvisor),
                                        new PropertyMetadata(true));

        #endregion Public Properties

        #region Methods

        public void FinishDrag(DragDropEffects resultEffects)
        {

        }

        /// <summary>
        /// Freezable requires this factory; WPF calls it to create the empty instance into which
        /// property values are copied when the advisor is cloned, so a subclass has to override it
        /// to keep its own type in copies.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DragSourceAdvisor();
        }

        /// <summary>
        /// Raises the DragSourceChanged event.
        /// </summary>
        protected virtual void OnDragSourceChanged()
        {
            // Subscribers run synchronously inside the DragSource change notification; with no
            // subscriber nothing is raised. The behaviors use this to move their drag handlers to
            // the new element.
            if (this.DragSourceChanged != null)
                this.DragSourceChanged(this, EventArgs.Empty);
        }

        #endregion Methods
    }
}
