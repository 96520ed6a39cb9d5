namespace Connecter.Controls
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;


    /// <summary>
    /// Provides a base class for drop-down controls.
    /// </summary>
    /// <remarks>
    /// This control must contain a control generated from <see cref="ToggleButton"/> type
    /// or a content that contains a ToggleButton.
    /// </remarks>
    public class DropDownBase : AdornedContentControl
    {
        #region Members

        /// <summary>
        /// Represents the toplevel window containing this instance.
        /// </summary>
        private Window mParentWindow;


        /// <summary>
        /// Represents the internal <see cref="ToggleButton"/> control.
        /// </summary>
        private ToggleButton mToggle; 

        #endregion //Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownBase"/> control.
        /// </summary>
        public DropDownBase()
        {
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        } 

        #endregion //Constructor


        #region Overrides

        /// <summary>
        /// Sets the data bindings for the control.
        /// </summary>
        private void SetBindings()
        {
            Binding b = new Binding();
            b.Source = this;
            b.Path = new PropertyPath("IsAdornerVisible");
            b.Mode = BindingMode.TwoWay;
            // The binding is two-way: checking the toggle opens the adorner, and closing it by
            // Escape or an outside click unchecks the toggle.
            System.Windows.Data.BindingOperations.SetBinding(this.mToggle, ToggleButton.IsCheckedProperty, b);
        }


        /// <summary>
        /// Gets the parent <see cref="System.Windows.Window"/> that host this control.
        /// </summary>
        private void GetParentWindow()
        {
            // Logical ancestors are searched first, then visual ones. First throws when neither
            // path reaches a Window, so the control must be hosted in one.
            this.mParentWindow = sybelio.Presentation.WPF.LogicalTreeUtils.Ancestors<Window>(this).FirstOrDefault();
            if (this.mParentWindow == null)
                this.mParentWindow = sybelio.Presentation.WPF.VisualTreeUtil.Ancestors<Window>(this).First();
        }


        /// <summary>
        /// Called when this control receives a <see cref="FrameworkElement.Loaded"/> event.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (mParentWindow != null)
                Mouse.RemovePreviewMouseDownHandler(mParentWindow, new MouseButtonEventHandler(OnPreviewMouseDownEventHandler));
            this.GetParentWindow();
            // A preview handler on the whole window sees every click before the clicked element
            // can handle it.
            Mouse.AddPreviewMouseDownHandler(mParentWindow, new MouseButtonEventHandler(OnPreviewMouseDownEventHandler));

            // Get the ToggleButton
            mToggle = Content as ToggleButton;
            if (mToggle == null)  // if Content is not a ToggleButton, search in visual tree
                mToggle = sybelio.Presentation.WPF.VisualTreeUtil.FindChild<ToggleButton>(Content as Visual);

            // Initialize the control
            if(mToggle != null)
                this.SetBindings();
        }


        /// <summary>
        /// Called when this control receives a <see cref="FrameworkElement.Unloaded"/> event.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (mParentWindow != null)
                Mouse.RemovePreviewMouseDownHandler(mParentWindow, new MouseButtonEventHandler(OnPreviewMouseDownEventHandler));
            mParentWindow = null;
        }


        /// <summary>
        /// Raises the <see cref="UIElement.PreviewKeyDown"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Key events from the adorner content route through the adorner layer, not through
            // this control. Escape therefore closes only while focus is in the control's own
            // content.
            if (e.Key == Key.Escape)
            {
                if (this.IsAdornerVisible == true)
                    this.IsAdornerVisible = false;
            }
        } 

        #endregion //Overrides


        #region Event handler
        /// <summary>
        /// Handles the <see cref="UIElement.PreviewMouseDown"/> event on the window containing this control.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        protected virtual void OnPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // A click on the toggle or inside the adorner content counts as over the control and
            // is left to the toggle. Only clicks elsewhere close it.
            if (this.IsAdornerVisible == true)
            {
                if (IsMouseOverEx == false)
                {
                    this.IsAdornerVisible = false;
                }
            }
        } 
        #endregion Event handler
    }
}
