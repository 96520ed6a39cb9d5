namespace Connecter.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;


    /// <summary>
    /// Provides a content control that displays an adorner.
    /// </summary>
    /// <remarks>
    /// The adorner is rendered above the UI element displaying the content of this control.
    /// This control displays an adorner next to its content. The adorner can be displayed or hidden
    /// with an animation if determined by the <see cref="IsAdornerVisible"/> property.
    /// The <see cref="ShowAdornerDelay"/> and <see cref="HideAdornerDelay"/> properties can be set to
    /// display the adorner with some delay. If the <see cref="IsAdornerVisible"/> property is changed again
    /// before the delay time passes the adorner visibility wont change.
    /// The <see cref="ShowOnMouseOverEnabled"/> property determine whether the adorner is displayed when the
    /// mouse is over this control whatever the <see cref="IsAdornerVisible"/> property value is.
    /// </remarks>
    public class AdornedContentControl : ContentControl
    {
        #region Members

        /// <summary>
        /// Represents the adorner layer this control renders its adorner in.
        /// </summary>
        private AdornerLayer mAdornerLayer;


        /// <summary>
        /// Represents the adorner.
        /// </summary>
        private FrameworkElementAdorner mAdorner;


        /// <summary>
        /// Represents the dispatcher timer used to delay the
        /// adorner be displayed.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mShowAdornerTimer;


        /// <summary>
        /// Represents the dispatcher timer used to delay the
        /// adorner be hidden.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mHideAdornerTimer;


        /// <summary>
        /// Represents the adorner's show state.
        /// </summary>
        private AdornerShowState mAdornerShowState;

        #endregion //Members


        #region Dependency properties


        #region AdornerContent

        /// <summary>
        /// Identifies the <see cref="AdornerContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.Register(
            "AdornerContent", typeof(FrameworkElement), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(OnAdornerContentChanged));


        /// <summary>
        /// Called when the value of the <see cref="AdornerContent"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnAdornerContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AdornedContentControl)o).OnAdornerContentChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }

        #endregion AdornerContent


        #region HorizontalAdornerPlacement

        /// <summary>
        /// Identifies the <see cref="HorizontalAdornerPlacement"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalAdornerPlacementProperty = DependencyProperty.Register(
            "HorizontalAdornerPlacement", typeof(AdornerPlacement), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside));
        #endregion //HorizontalAdornerPlacement


        #region VerticalAdornerPlacement

        /// <summary>
        /// Identifies the <see cref="VerticalAdornerPlacement"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalAdornerPlacementProperty = DependencyProperty.Register(
            "VerticalAdornerPlacement", typeof(AdornerPlacement), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(AdornerPlacement.Inside));
        #endregion //VerticalAdornerPlacement


        #region AdornerOffsetX

        /// <summary>
        /// Identifies the <see cref="AdornerOffsetX"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerOffsetXProperty = DependencyProperty.Register(
            "AdornerOffsetX", typeof(double), typeof(AdornedContentControl));
        #endregion //AdornerOffsetX


        #region AdornerOffsetY

        /// <summary>
        /// Identifies the <see cref="AdornerOffsetY"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerOffsetYProperty = DependencyProperty.Register(
            "AdornerOffsetY", typeof(double), typeof(AdornedContentControl));
        #endregion //AdornerOffsetY


        #region IsAdornerOffsetRelativeToMouse

        /// <summary>
        /// Identifies the <see cref="IsAdornerOffsetRelativeToMouse"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdornerOffsetIsRelativeToMouseProperty = DependencyProperty.Register(
            "IsAdornerOffsetRelativeToMouse", typeof(bool), typeof(AdornedContentControl),
            new PropertyMetadata(false));
        #endregion // IsAdornerOffsetRelativeToMouse


        #region AdornerShowBehavior

        /// <summary>
        /// Identifies the <see cref="AdornerShowBehavior"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerShowBehaviorProperty = DependencyProperty.Register(
            "AdornerShowBehavior", typeof(ShowBehavior), typeof(AdornedContentControl),
            new PropertyMetadata(ShowBehavior.FadeIn));
        #endregion //AdornerShowBehavior


        #region AdornerHideBehavior

        /// <summary>
        /// Identifies the <see cref="AdornerHideBehavior"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerHideBehaviorProperty = DependencyProperty.Register(
            "AdornerHideBehavior", typeof(HideBehavior), typeof(AdornedContentControl),
            new PropertyMetadata(HideBehavior.FadeOut));
        #endregion //AdornerHideBehavior


        #region AdornerFadeInTime

        /// <summary>
        /// Identifies the <see cref="AdornerFadeInTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerFadeInTimeProperty = DependencyProperty.Register(
            "AdornerFadeInTime", typeof(double), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(0.25));
        #endregion //AdornerFadeInTime


        #region AdornerFadeOutTime

        /// <summary>
        /// Identifies the <see cref="AdornerFadeOutTime"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdornerFadeOutTimeProperty = DependencyProperty.Register(
            "AdornerFadeOutTime", typeof(double), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(0.25));
        #endregion //AdornerFadeOutTime


        #region ShowAdornerDelay

        /// <summary>
        /// Identifies the <see cref="ShowAdornerDelay"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAdornerDelayProperty = DependencyProperty.Register(
            "ShowAdornerDelay", typeof(double), typeof(AdornedContentControl),
            new PropertyMetadata(0.5, OnShowAdornerDelayChanged));


        /// <summary>
        /// Called when the value of the <see cref="ShowAdornerDelay"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnShowAdornerDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AdornedContentControl)o).mShowAdornerTimer.Interval = TimeSpan.FromSeconds((double)e.NewValue);
        }

        #endregion //ShowAdornerDelay


        #region HideAdornerDelay

        /// <summary>
        /// Identifies the <see cref="HideAdornerDelay"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideAdornerDelayProperty = DependencyProperty.Register(
            "HideAdornerDelay", typeof(double), typeof(AdornedContentControl),
            new PropertyMetadata(1.0, OnHideAdornerDelayChanged));


        /// <summary>
        /// Called when the value of the <see cref="HideAdornerDelay"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnHideAdornerDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AdornedContentControl)o).mHideAdornerTimer.Interval = TimeSpan.FromSeconds((double)e.NewValue);
        }

        #endregion //HideAdornerDelay


        #region IsAdornerVisible

        /// <summary>
        /// Identifies the <see cref="IsAdornerVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            "IsAdornerVisible", typeof(bool), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(OnIsAdornerVisibleChanged));


        /// <summary>
        /// Called when the value of the <see cref="IsAdornerVisible"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnIsAdornerVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((AdornedContentControl)o).ShowOrHideAdorner();
        }

        #endregion //IsAdornerVisible


        #region ShowOnMouseOverEnabled

        /// <summary>
        /// Identifies the <see cref="ShowOnMouseOverEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowOnMouseOverEnabledProperty = DependencyProperty.Register(
            "ShowOnMouseOverEnabled", typeof(bool), typeof(AdornedContentControl),
            new FrameworkPropertyMetadata(false, OnShowOnMouseOverEnabledPropertyChanged));


        /// <summary>
        /// Called when the value of the <see cref="ShowOnMouseOverEnabled"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnShowOnMouseOverEnabledPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // A hide delay started by an earlier mouse leave is dropped when the mode changes, so
            // it cannot hide the adorner afterwards.
            AdornedContentControl owner = (AdornedContentControl)o;
            owner.mHideAdornerTimer.Stop();
        }

        #endregion //ShowOnMouseOverEnabled


        #region IsMouseOverAdorner

        /// <summary>
        /// Identifies the <see cref="IsMouseOverAdorner"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsMouseOverAdornerPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsMouseOverAdorner", typeof(bool), typeof(AdornedContentControl),
            new PropertyMetadata(false, OnIsMouseOverAdornerPropertyChanged));


        /// <summary>
        /// Identifies the <see cref="IsMouseOverAdorner"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverAdornerProperty = IsMouseOverAdornerPropertyKey.DependencyProperty;


        /// <summary>
        /// Called when the value of the <see cref="IsMouseOverAdorner"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void OnIsMouseOverAdornerPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AdornedContentControl owner = (AdornedContentControl)o;
            owner.OnIsMouseOverAdornerChanged(e);
        }

        #endregion //IsMouseOverAdorner


        #region IsMouseOver

        /// <summary>
        /// Identifies the <see cref="IsMouseOverEx"/> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsMouseOverExPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsMouseOverEx", typeof(bool), typeof(AdornedContentControl),
            new PropertyMetadata(false, IsMouseOverExPropertyChanged));


        /// <summary>
        /// Identifies the <see cref="IsMouseOverEx"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsMouseOverExProperty = IsMouseOverExPropertyKey.DependencyProperty;


        /// <summary>
        /// Called when the value of the <see cref="IsMouseOverEx"/> dependency property has changed.
        /// </summary>
        /// <param name="o">The object on which the dependency property has changed its value.</param>
        /// <param name="e">Event data for the event.</param>
        private static void IsMouseOverExPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AdornedContentControl owner = (AdornedContentControl)o;
            owner.OnIsMouseOverExChanged((bool)e.NewValue);
        }

        #endregion //IsMouseOver


        #endregion //Dependency properties


        #region MouseEnterEx

        /// <summary>
        /// Identifies the <see cref="MouseEnterExEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent MouseEnterExEvent = EventManager.RegisterRoutedEvent(
            "MouseEnterEx", RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(AdornedContentControl));


        /// <summary>
        /// Occurs when the <see cref="IsMouseOverEx"/> property value changes
        /// from false to true.
        /// </summary>
        public event MouseEventHandler MouseEnterEx
        {
            add { this.AddHandler(MouseEnterExEvent, value); }
            remove { this.RemoveHandler(MouseEnterExEvent, value); }
        }
        #endregion //MouseEnterEx

        #region MouseLeaveEx

        /// <summary>
        /// Identifies the <see cref="MouseLeaveExEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent MouseLeaveExEvent = EventManager.RegisterRoutedEvent(
            "MouseLeaveEx", RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(AdornedContentControl));


        /// <summary>
        /// Occurs when the <see cref="IsMouseOverEx"/> property value changes
        /// from true to false.
        /// </summary>
        public event MouseEventHandler MouseLeaveEx
        {
            add { this.AddHandler(MouseLeaveExEvent, value); }
            remove { this.RemoveHandler(MouseLeaveExEvent, value); }
        }
        #endregion //MouseLeaveEx


        #region IsKeyboardFocusWithinEx
        /// <summary>
        /// Identifies the <see cref="IsKeyboardFocusWithinEx"/> dependency
        /// property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsKeyboardFocusWithinExPropertyKey = DependencyProperty.RegisterReadOnly(
           "IsKeyboardFocusWithinEx", typeof(bool), typeof(AdornedContentControl),
           new PropertyMetadata(false));


        /// <summary>
        /// Identifies the <see cref="IsKeyboardFocusWithinEx"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardFocusWithinExProperty = IsKeyboardFocusWithinExPropertyKey.DependencyProperty;
        #endregion //IsKeyboardFocusWithinEx

        #region Properties

        /// <summary>
        /// Gets the adorner displayed when the <see cref="IsAdornerVisible"/> is true.
        /// </summary>
        protected FrameworkElementAdorner Adorner
        {
            get { return this.mAdorner; }
        }


        /// <summary>
        /// Gets or sets the show state of the adorner.
        /// </summary>
        protected AdornerShowState AdornerState
        {
            get { return this.mAdornerShowState; }
            set
            {
                // The hook runs on every assignment, including one that repeats the current state,
                // so overrides must accept oldValue equal to newValue.
                AdornerShowState old = this.mAdornerShowState;
                this.mAdornerShowState = value;
                this.OnAdornerStateChanged(old, value);
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the adorner is visible.
        /// </summary>
        public bool IsAdornerVisible
        {
            get { return (bool)this.GetValue(IsAdornerVisibleProperty); }
            set { this.SetValue(IsAdornerVisibleProperty, value); }
        }


        /// <summary>
        /// Gets or sets the adorner content.
        /// </summary>
        public FrameworkElement AdornerContent
        {
            get { return (FrameworkElement)this.GetValue(AdornerContentProperty); }
            set { this.SetValue(AdornerContentProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating the horizontal placement of the adorner on its target element.
        /// </summary>
        public AdornerPlacement HorizontalAdornerPlacement
        {
            get { return (AdornerPlacement)this.GetValue(HorizontalAdornerPlacementProperty); }
            set { this.SetValue(HorizontalAdornerPlacementProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating the vertical placement of the adorner on its target element.
        /// </summary>
        public AdornerPlacement VerticalAdornerPlacement
        {
            get { return (AdornerPlacement)this.GetValue(VerticalAdornerPlacementProperty); }
            set { this.SetValue(VerticalAdornerPlacementProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating the horizontal offset to the
        /// adorner position.
        /// </summary>
        public double AdornerOffsetX
        {
            get { return (double)this.GetValue(AdornerOffsetXProperty); }
            set { this.SetValue(AdornerOffsetXProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating the vertical offset to the
        /// adorner position.
        /// </summary>
        public double AdornerOffsetY
        {
            get { return (double)this.GetValue(AdornerOffsetYProperty); }
            set { this.SetValue(AdornerOffsetYProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the adorner offset is relative to the
        /// mouse position.
        /// </summary>
        public bool IsAdornerOffsetRelativeToMouse
        {
            get { return (bool)this.GetValue(IsAdornerOffsetIsRelativeToMouseProperty); }
            set { this.SetValue(IsAdornerOffsetIsRelativeToMouseProperty, value); }
        }


        /// <summary>
        /// Gets or sets the behavior to use when the <see cref="IsAdornerVisible"/> becomes true.
        /// </summary>
        public ShowBehavior AdornerShowBehavior
        {
            get { return (ShowBehavior)this.GetValue(AdornerShowBehaviorProperty); }
            set { this.SetValue(AdornerShowBehaviorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the behavior to use when the <see cref="IsAdornerVisible"/> becomes false.
        /// </summary>
        public HideBehavior AdornerHideBehavior
        {
            get { return (HideBehavior)this.GetValue(AdornerHideBehaviorProperty); }
            set { this.SetValue(AdornerHideBehaviorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the time in seconds of the adorner's fade in animation.
        /// </summary>
        public double AdornerFadeInTime
        {
            get { return (double)this.GetValue(AdornerFadeInTimeProperty); }
            set { this.SetValue(AdornerFadeInTimeProperty, value); }
        }


        /// <summary>
        /// Gets or sets the time in seconds of the adorner's fade out animation.
        /// </summary>
        public double AdornerFadeOutTime
        {
            get { return (double)this.GetValue(AdornerFadeOutTimeProperty); }
            set { this.SetValue(AdornerFadeOutTimeProperty, value); }
        }


        /// <summary>
        /// Gets or sets the delay for showing the adorner.
        /// </summary>
        /// <remarks>
        /// The delay is in seconds.
        /// The delay occurs only when the value of <see cref="IsAdornerVisible"/> is true,
        /// when <see cref="IsAdornerVisible"/> changes while a delay for showing
        /// (or hiding) the adorner is active the current delay is canceled
        /// and a new delay is initiated.
        /// When <see cref="IsAdornerVisible"/> becomes true the adorner is displayed
        /// only after this delay passes.
        /// </remarks>
        public double ShowAdornerDelay
        {
            get { return (double)this.GetValue(ShowAdornerDelayProperty); }
            set { this.SetValue(ShowAdornerDelayProperty, value); }
        }


        /// <summary>
        /// Gets or sets the delay for hiding the adorner.
        /// </summary>
        /// <remarks>
        /// The delay is in seconds.
        /// The delay occurs only when the value of <see cref="IsAdornerVisible"/> is false,
        /// when <see cref="IsAdornerVisible"/> changes while a delay for showing
        /// (or hiding) the adorner is active the current delay is canceled
        /// and a new delay is initiated.
        /// When <see cref="IsAdornerVisible"/> becomes false the adorner is hidden
        /// only after this delay passes.
        /// </remarks>
        public double HideAdornerDelay
        {
            get { return (double)this.GetValue(HideAdornerDelayProperty); }
            set { this.SetValue(HideAdornerDelayProperty, value); }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the adorner content will be displayed
        /// always the mouse is over this control, whatever <see cref="IsAdornerVisible"/>
        /// is true or false.
        /// </summary>
        public bool ShowOnMouseOverEnabled
        {
            get { return (bool)this.GetValue(ShowOnMouseOverEnabledProperty); }
            set { this.SetValue(ShowOnMouseOverEnabledProperty, value); }
        }


        /// <summary>
        /// Gets a value indicating whether the mouse is over the adorner content.
        /// </summary>
        public bool IsMouseOverAdorner
        {
            get { return (bool)this.GetValue(IsMouseOverAdornerProperty); }
            private set { this.SetValue(IsMouseOverAdornerPropertyKey, value); }
        }


        /// <summary>
        /// Gets a value indicating whether the mouse is over either this control
        /// or the adorner content.
        /// </summary>
        public bool IsMouseOverEx
        {
            get { return (bool)this.GetValue(IsMouseOverExProperty); }
            private set { this.SetValue(IsMouseOverExPropertyKey, value); }
        }


        /// <summary>
        /// Gets a value indicating the focusable descendant element of this control
        /// or the adorner content has logical focus.
        /// </summary>
        public bool IsKeyboardFocusWithinEx
        {
            get { return (bool)this.GetValue(IsKeyboardFocusWithinExProperty); }
            private set { this.SetValue(IsKeyboardFocusWithinExPropertyKey, value); }
        }
        #endregion //Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AdornedContentControl"/> class.
        /// </summary>
        public AdornedContentControl()
        {
            // The control itself takes no focus; focus goes to its content, which feeds
            // IsKeyboardFocusWithin.
            this.Focusable = false;
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            // default(AdornerShowState) is Visible, whose value is 0, so the state has to be set
            // to Hidden explicitly. Left at the default, the first fade-in would return early as
            // if already shown, and no adorner would ever be created.
            this.mAdornerShowState = AdornerShowState.Hidden;

            // The delay callbacks write straight to these timers, so the timers must exist before
            // either delay property can change.
            this.mShowAdornerTimer = new System.Windows.Threading.DispatcherTimer();
            this.mShowAdornerTimer.Tick += new EventHandler(OnShowAdornerTimerTick);
            // Property-changed callbacks do not fire for default values, so the intervals are
            // seeded here from the defaults: 0.5 s to show and 1.0 s to hide.
            this.mShowAdornerTimer.Interval = TimeSpan.FromSeconds(this.ShowAdornerDelay);

            this.mHideAdornerTimer = new System.Windows.Threading.DispatcherTimer();
            this.mHideAdornerTimer.Tick += new EventHandler(OnHideAdornerTimerTick);
            this.mHideAdornerTimer.Interval = TimeSpan.FromSeconds(this.HideAdornerDelay);
        } 
        #endregion //Constructor


        #region Overrides

        /// <summary>
        /// Determine whether the adorner has been created.
        /// </summary>
        internal bool IsAdornerCreated()
        {
            // True only between EnsureAdorner creating the adorner and DestroyAdornerAndLayer
            // clearing both fields.
            return mAdornerLayer != null && mAdorner != null;
        }


        /// <summary>
        /// Creates and returns the adorner.
        /// </summary>
        protected virtual FrameworkElementAdorner CreateAdorner()
        {
            // Placement is read only here, so a change takes effect on the next creation. Offsets
            // are also reapplied by RefreshAdornerPlacement.
            return new FrameworkElementAdorner(this.AdornerContent, this, this.HorizontalAdornerPlacement, this.VerticalAdornerPlacement, this.AdornerOffsetX, this.AdornerOffsetY);
        }


        /// <summary>
        /// Places the adorner near the mouse cursor.
        /// </summary>
        private void PlaceAdornerNearMouseCursor()
        {
            // Precondition: mAdorner is not null. The position is the point returned for this
            // control plus the offsets. For example, a point of (40, 10) with offsets (5, 20)
            // places the adorner at (45, 30).
            System.Windows.Point pos = sybelio.Presentation.WPF.MouseHelpers.GetCorrectPosition(this);
            mAdorner.PositionX = pos.X + AdornerOffsetX;
            mAdorner.PositionY = pos.Y + AdornerOffsetY;
            mAdorner.InvalidateArrange();
        }


        /// <summary>
        /// Re-arranges the adorner (when showing it).
        /// </summary>
        protected void RefreshAdornerPlacement()
        {
            if (this.mAdorner == null)
                return;

            if (IsAdornerOffsetRelativeToMouse == true)
            {
                this.PlaceAdornerNearMouseCursor();
            }
            else
            {
                // NaN is written whenever the offset is not mouse-relative, so a position left
                // over from mouse mode is not kept alongside the fixed offsets.
                this.mAdorner.PositionX = double.NaN;
                this.mAdorner.PositionY = double.NaN;
                this.mAdorner.OffsetX = this.AdornerOffsetX;
                this.mAdorner.OffsetY = this.AdornerOffsetY;
                this.mAdorner.InvalidateArrange();
            }
        }


        /// <summary>
        /// Called when the value of the <see cref="AdornerState"/> property has changed.
        /// </summary>
        /// <param name="oldValue">The property old value.</param>
        /// <param name="newValue">The property new value.</param>
        protected virtual void OnAdornerStateChanged(AdornerShowState oldValue, AdornerShowState newValue)
        {
            // Only a move from Hidden or FadingOut into Visible or FadingIn repositions the
            // adorner. FadingIn to Visible at the end of a fade does not, so the adorner does not
            // jump to where the mouse has moved meanwhile.
            switch (oldValue)
            {
                case AdornerShowState.Hidden:
                case AdornerShowState.FadingOut:
                    switch (newValue)
                    {
                        case AdornerShowState.Visible:
                        case AdornerShowState.FadingIn:
                            // Set the adorner placement just before it is displayed
                            // to update the placement if the mouse cursor has changed.
                            if (IsAdornerOffsetRelativeToMouse == true && this.mAdorner != null)
                            {
                                this.PlaceAdornerNearMouseCursor();
                            }
                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Ensures an adorner is attached to this control.
        /// </summary>
        private void EnsureAdorner()
        {
            // Repeated calls reuse the existing adorner, so a show while the adorner is visible or
            // fading out never adds a second one.
            if (mAdorner != null)
                return;

            if (AdornerContent != null)
            {
                // The layer comes from the nearest AdornerDecorator ancestor and is cached until
                // the adorner is destroyed. With no such ancestor, no adorner is created.
                if (mAdornerLayer == null)
                {
                    AdornerDecorator ad = sybelio.Presentation.WPF.VisualTreeUtil.FindParent<AdornerDecorator>(this);
                    if (ad != null)
                        mAdornerLayer = ad.AdornerLayer;
                }

                if (mAdornerLayer != null)
                {
                    this.mAdorner = this.CreateAdorner();

                    // The adorner is positioned before it is added to the layer, so the first
                    // arrange already uses the mouse position.
                    if (IsAdornerOffsetRelativeToMouse == true)
                    {
                        this.PlaceAdornerNearMouseCursor();
                    }

                    mAdornerLayer.Add(mAdorner);
                }
            }
        }


        /// <summary>
        /// Destroys the adorner and the adorner layer.
        /// </summary>
        private void DestroyAdornerAndLayer()
        {
            if (mAdornerLayer == null || mAdorner == null)
                return;

            // The adorner is removed from the layer first, then its content is detached. The next
            // show wraps the same AdornerContent in a new adorner, and a WPF element can have only
            // one parent.
            mAdornerLayer.Remove(mAdorner);
            mAdorner.DisconnectChild();                
            mAdorner = null;
            // The layer is looked up again on the next show, so a move of this control under
            // another decorator is picked up.
            mAdornerLayer = null;
        }

        
        /// <summary>
        /// Updates the value for the DataContext property on the adorner content
        /// based on the current DataContext of this control.
        /// </summary>
        protected virtual void UpdateAdornerContentDataContext()
        {
            // Precondition: AdornerContent is not null; the callers check this. The content is
            // hosted in the decorator's adorner layer, not under this control, so without this
            // copy it would inherit its DataContext from there.
            this.AdornerContent.DataContext = this.DataContext;
        }        


        /// <summary>
        /// Called when the value of the <see cref="AdornerContent"/> dependency property has changed.
        /// </summary>
        /// <param name="oldContent">The property old value.</param>
        /// <param name="newContent">The property new value.</param>
        protected virtual void OnAdornerContentChanged(FrameworkElement oldContent, FrameworkElement newContent)
        {
            if (oldContent != null)
            {
                // A new delegate for the same method and target compares equal to the one added,
                // so -= detaches it. A replaced content then no longer drives IsMouseOverAdorner
                // or the focus tracking.
                oldContent.MouseEnter -= new MouseEventHandler(OnAdornerContentMouseEnter);
                oldContent.MouseLeave -= new MouseEventHandler(OnAdornerContentMouseLeave);
                oldContent.IsKeyboardFocusWithinChanged -= new DependencyPropertyChangedEventHandler(OnAdornerContentIsKeyboardFocusWithinChanged);
            }

            if (newContent != null)
            {
                newContent.MouseEnter += new MouseEventHandler(OnAdornerContentMouseEnter);
                newContent.MouseLeave += new MouseEventHandler(OnAdornerContentMouseLeave);
                newContent.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(OnAdornerContentIsKeyboardFocusWithinChanged);
                // Later DataContext changes are passed on by OnDataContextChanged.
                UpdateAdornerContentDataContext();
            }
        }

        #endregion //Overrides

        #region Private Methods

        /// <summary>
        /// Shows or hides the adorner based on <see cref="IsAdornerVisible"/> value.
        /// </summary>
        private void ShowOrHideAdorner()
        {
            if (this.IsAdornerVisible == true)
            {
                // With the defaults, setting IsAdornerVisible to true at 0 s starts the fade-in at
                // 0.5 s, and full opacity is reached at 0.75 s. A delay of zero or less shows at
                // once.
                if (this.ShowAdornerDelay > 0)
                {
                    // A running timer is not restarted, so the delay counts from the first
                    // request. The hide timer is left running; its tick rechecks IsAdornerVisible
                    // and does nothing when the flag is true again.
                    if (this.mShowAdornerTimer.IsEnabled == false)
                        this.mShowAdornerTimer.Start();
                }
                else
                {
                    ShowAdornerBasedOnShowBehavior();
                }
            }
            else
            {
                // With the defaults, setting false at 0 s starts the fade-out at 1.0 s, and the
                // adorner is removed at 1.25 s.
                if (this.HideAdornerDelay > 0)
                {
                    if (this.mHideAdornerTimer.IsEnabled == false)
                        this.mHideAdornerTimer.Start();
                }
                else
                {
                    HideAdornerBasedOnHideBehavior();
                }
            }
        }


        #region Show

        /// <summary>
        /// Shows the adorner based on the value of the <see cref="AdornerShowBehavior"/> value.
        /// </summary>
        private void ShowAdornerBasedOnShowBehavior()
        {
            switch (this.AdornerShowBehavior)
            {
                case ShowBehavior.Show:
                    this.ShowAdorner();
                    break;

                case ShowBehavior.FadeIn:
                    this.ShowAdornerWithFadeIn();
                    break;
            }
        }


        /// <summary>
        /// Shows the adorner without any fade-in animation.
        /// </summary>
        /// <remarks>
        /// This method set all animation properties to null and the 
        /// opacity of the adorner to 1.
        /// </remarks>
        private void ShowAdorner()
        {
            if (this.AdornerContent == null)
                return;

            // A running fade holds the animated opacity, which takes precedence over a local
            // value. It is removed first so that Opacity = 1 actually shows.
            this.AdornerContent.BeginAnimation(FrameworkElement.OpacityProperty, null);
            this.AdornerContent.Opacity = 1;
            // The adorner is created before the state changes, so OnAdornerStateChanged has one to
            // place.
            this.EnsureAdorner();
            this.AdornerState = AdornerShowState.Visible;
        }


        /// <summary>
        /// Shows the adorner with fade-in animation.
        /// </summary>
        /// <remarks>
        /// This method create a new animation for the adorner.
        /// The animation changes the opacity of the adorner from its current value
        /// to 1 during <see cref="AdornerFadeInTime"/> seconds, at the end of animation
        /// the adorner state becomes visible.
        /// </remarks>
        private void ShowAdornerWithFadeIn()
        {
            if (this.AdornerContent == null)
                return;

            // An adorner that is already showing or fading in is left alone; starting again would
            // restart the fade.
            if (AdornerState == AdornerShowState.Visible || AdornerState == AdornerShowState.FadingIn)
                return;

            // Only a hidden adorner starts from opacity 0 in a newly created adorner. When a
            // fade-out is interrupted, the existing adorner is kept and the fade-in continues from
            // its current opacity.
            if (AdornerState == AdornerShowState.Hidden)
            {
                // Any running fade is cleared for the same reason as in ShowAdorner, so the local
                // opacity of 0 takes effect.
                this.AdornerContent.BeginAnimation(UIElement.OpacityProperty, null);
                this.AdornerContent.Opacity = 0;
                this.EnsureAdorner();
            }

            // Only the target value is given, so the animation starts from the current opacity and
            // always takes the full AdornerFadeInTime. For example, a fade-out cut off at 0.6
            // climbs back from 0.6 to 1 in 0.25 s by default.
            DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(this.AdornerFadeInTime)));
            da.Completed += new EventHandler(OnFadeInAnimationCompleted);
            // The Completed handler must be attached before Freeze, because a frozen timeline
            // cannot be changed.
            da.Freeze();
            // The state is set before the animation starts, for two reasons. The Hidden or
            // FadingOut to FadingIn transition positions a mouse-relative adorner before any of it
            // becomes visible. The completion handler can also recognise this fade by its state.
            this.AdornerState = AdornerShowState.FadingIn;

            this.AdornerContent.BeginAnimation(FrameworkElement.OpacityProperty, da);
        }


        /// <summary>
        /// Handles the <see cref="Timeline.Completed"/> event of the animation
        /// used increase the adorner opacity.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnFadeInAnimationCompleted(object sender, EventArgs e)
        {
            // A show, hide or fade-out that happened during this fade has already changed the
            // state, so a stale completion must not mark the adorner Visible.
            if (AdornerState == AdornerShowState.FadingIn)
                AdornerState = AdornerShowState.Visible;
        }

        #endregion Show


        #region Hide

        /// <summary>
        /// Hides the adorner based on the value of the <see cref="AdornerHideBehavior"/> value.
        /// </summary>
        private void HideAdornerBasedOnHideBehavior()
        {
            switch (this.AdornerHideBehavior)
            {
                case HideBehavior.Hide:
                    this.HideAdorner();
                    break;

                case HideBehavior.FadeOut:
                    this.HideAdornerWithFadeOut();
                    break;
            }
        }


        /// <summary>
        /// Hides the adorner without any fade-out animation.
        /// </summary>
        private void HideAdorner()
        {
            // The state is set first, so a fade completion arriving later finds Hidden and does
            // nothing.
            this.AdornerState = AdornerShowState.Hidden;
            this.DestroyAdornerAndLayer();
        }


        /// <summary>
        /// Hides the adorner with fade-out animation.
        /// </summary>
        /// <remarks>
        /// This method create a new animation for the adorner.
        /// The animation changes the opacity of the adorner from its current value
        /// to 0 during <see cref="AdornerFadeOutTime"/> seconds, at the end of animation
        /// the adorner is removed.
        /// </remarks>
        private void HideAdornerWithFadeOut()
        {
            // A second fade-out never starts over a running one, and there is nothing to fade when
            // hidden or without content.
            if (AdornerState == AdornerShowState.FadingOut || AdornerState == AdornerShowState.Hidden || this.AdornerContent == null)
                return;

            // The fade runs from the current opacity down to 0 over the full AdornerFadeOutTime. A
            // fade-in cut off at 0.4 still takes 0.25 s by default to vanish.
            DoubleAnimation da = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(this.AdornerFadeOutTime)));
            da.Completed += new EventHandler(OnFadeOutAnimationCompleted);
            da.Freeze();
            this.AdornerState = AdornerShowState.FadingOut;
            this.AdornerContent.BeginAnimation(FrameworkElement.OpacityProperty, da);
        }


        /// <summary>
        /// Handles the <see cref="Timeline.Completed"/> event of the animation
        /// used to decrease the adorner opacity.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnFadeOutAnimationCompleted(object sender, EventArgs e)
        {
            // If a show happened during the fade, the state is no longer FadingOut and the adorner
            // must stay. A completion that arrives after a hard hide finds Hidden and does
            // nothing.
            if (AdornerState == AdornerShowState.FadingOut)
            {
                this.AdornerState = AdornerShowState.Hidden;
                this.DestroyAdornerAndLayer();
            }
        }       

        #endregion //Hide


        #region AdornerContent Events

        /// <summary>
        /// Handles the <see cref="UIElement.MouseEnter"/> event on the adorner content to set
        /// <see cref="IsMouseOverAdorner"/> to true.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnAdornerContentMouseEnter(object sender, MouseEventArgs e)
        {
            // The flag is set before the virtual hook, which refreshes IsMouseOverEx from it.
            this.IsMouseOverAdorner = true;
            this.OnAdornerContentMouseEnter(e);
        }


        /// <summary>
        /// Handles the <see cref="UIElement.MouseLeave"/> event on the adorner content to set
        /// <see cref="IsMouseOverAdorner"/> to false.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void OnAdornerContentMouseLeave(object sender, MouseEventArgs e)
        {
            this.IsMouseOverAdorner = false;
            this.OnAdornerContentMouseLeave(e);
        }


        /// <summary>
        /// Called when <see cref="AdornerContent"/> receives a <see cref="UIElement.MouseEnterEvent"/> event.
        /// The default implementation calls <see cref="RefreshIsMouseOverEx"/>.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnAdornerContentMouseEnter(MouseEventArgs e)
        {
            this.RefreshIsMouseOverEx();
        }


        /// <summary>
        /// Called when <see cref="AdornerContent"/> receives a <see cref="UIElement.MouseLeaveEvent"/> event.
        /// The default implementation calls <see cref="RefreshIsMouseOverEx"/>.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnAdornerContentMouseLeave(MouseEventArgs e)
        {
            // Call RefreshIsMouseOverEx after window change and focus were completely changed
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This refresh is deferred to Input priority. When the mouse crosses from this
                // control onto the adorner, or back, the leave of one element comes before the
                // enter of the other. Refreshing at once would drop IsMouseOverEx to false for a
                // moment, which raises MouseLeaveEx and, with ShowOnMouseOverEnabled, flips
                // IsAdornerVisible. The refresh is skipped only when the control is unloaded and
                // no adorner content is left.
                if (this.IsLoaded == true || AdornerContent != null)
                    this.RefreshIsMouseOverEx();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }


        /// <summary>
        /// Called when the value of the <see cref="IsMouseOverAdorner"/> dependency property has changed.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnIsMouseOverAdornerChanged(DependencyPropertyChangedEventArgs e)
        { }

        #endregion AdornerContent Events


        #region IsMouseOver

        /// <summary>
        /// Handles the <see cref="UIElement.MouseEnter"/> routed event to set the <see cref="IsMouseOverEx"/>
        /// property to true.
        /// </summary>
        /// <param name="e">Event arguments, see <see cref="RoutedEventArgs"/>.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            this.RefreshIsMouseOverEx();
        }


        /// <summary>
        /// Handles the <see cref="UIElement.MouseLeave"/> routed event to set the <see cref="IsMouseOverEx"/>
        /// property to false.
        /// </summary>
        /// <param name="e">Event arguments, see <see cref="RoutedEventArgs"/>.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Call RefreshIsMouseOverEx after window change and focus were completely changed
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // This is deferred for the same reason as the adorner content's leave: a move from
                // this control onto the adorner must not report a leave in between.
                if (this.IsLoaded == true || AdornerContent != null)
                    this.RefreshIsMouseOverEx();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }


        /// <summary>
        /// Sets the value of the <see cref="IsMouseOverEx"/> property.
        /// </summary>
        private void RefreshIsMouseOverEx()
        {
            // IsMouseOver covers only this control's own tree. The adorner sits in the adorner
            // layer outside that tree, so its hover is tracked separately.
            this.IsMouseOverEx = this.IsMouseOver || this.IsMouseOverAdorner;
        }


        /// <summary>
        /// Called when the value of the <see cref="IsMouseOverExProperty"/> dependency
        /// property value has changed.
        /// </summary>
        /// <param name="newValue">The new value of the <see cref="IsMouseOverExProperty"/> dependency
        /// property.</param>
        protected virtual void OnIsMouseOverExChanged(bool newValue)
        {
            // This runs only on an actual change, because the property callback fires only when
            // the value differs. Enter and leave events therefore always alternate.
            MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, Environment.TickCount);
            if (newValue == true)
            {
                args.RoutedEvent = MouseEnterExEvent;
            }
            else
            {
                args.RoutedEvent = MouseLeaveExEvent;
            }
            args.Source = this;
            this.RaiseEvent(args);

            // Hover then drives IsAdornerVisible and, through it, the show and hide delays. Moving
            // from this control onto the adorner keeps the value true, so the adorner stays up
            // while it is in use.
            if (ShowOnMouseOverEnabled == true && AdornerContent != null)
            {
                this.IsAdornerVisible = newValue;
            }
        }

        #endregion //IsMouseOver


        #region IsKeyboardFocusWithinEx

        /// <summary>
        /// Sets the value of the <see cref="IsKeyboardFocusWithinEx"/> property.
        /// </summary>
        private void RefreshIsKeyboardFocusWithinEx()
        {
            // The adorner content is not a descendant of this control, so its focus has to be
            // checked on its own.
            this.IsKeyboardFocusWithinEx = this.IsKeyboardFocusWithin || (AdornerContent != null && AdornerContent.IsKeyboardFocusWithin);
        }


        /// <summary>
        /// Called when this element or any below element in
        /// the visual tree gets keyboard focus
        /// (<see cref="UIElement.IsKeyboardFocusWithin"/> changes)
        /// </summary>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            this.RefreshIsKeyboardFocusWithinEx();
        }


        /// <summary>
        /// Handles the <see cref="UIElement.IsKeyboardFocusWithinChanged"/> event of the
        /// <see cref="AdornedContentControl.AdornerContent"/> UI element.
        /// </summary>
        /// <param name="sender">The element raising the event, see <see cref="AdornerContent"/>.</param>
        /// <param name="e">Event arguments, see <see cref="DependencyPropertyChangedEventArgs"/>.</param>
        private void OnAdornerContentIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.RefreshIsKeyboardFocusWithinEx();
        }

        #endregion //IsKeyboardFocusWithinEx

        #region ShowAdornerTimer

        /// <summary>
        /// Called when this control receives a <see cref="FrameworkElement.Unloaded"/> event.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">The event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // A running DispatcherTimer is held by the dispatcher and would still tick on the
            // unloaded control, so both timers are stopped.
            this.IsAdornerVisible = false;
            mShowAdornerTimer.Stop();
            mHideAdornerTimer.Stop();
            // The adorner is removed at once rather than faded out.
            this.HideAdorner();
        }


        /// <summary>
        /// Called when the value of the <see cref="FrameworkElement.DataContext"/> property 
        /// has changed. Updates the value of the DataContext property on the 
        /// adorner content based on the new DataContext property value.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">The event data.</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AdornerContent != null)
                this.UpdateAdornerContentDataContext();
        }


        /// <summary>
        /// Called when the <see cref="mShowAdornerTimer"/> time is elapsed.
        /// </summary>
        /// <param name="sender">The object triggering the event.</param>
        /// <param name="e">The event data.</param>
        private void OnShowAdornerTimerTick(object sender, EventArgs e)
        {
            // The timer is one-shot: it stops at its first tick. The flag is checked again because
            // it may have flipped back during the delay; setting true and then false within 0.5 s
            // shows nothing.
            mShowAdornerTimer.Stop();
            if (this.IsAdornerVisible == true)
            {
                ShowAdornerBasedOnShowBehavior();
            }
        }


        /// <summary>
        /// Called when the <see cref="mHideAdornerTimer"/> time is elapsed.
        /// </summary>
        /// <param name="sender">The object triggering the event.</param>
        /// <param name="e">The event data.</param>
        private void OnHideAdornerTimerTick(object sender, EventArgs e)
        {
            // Likewise, a hide requested and then withdrawn within the delay leaves the adorner
            // shown.
            mHideAdornerTimer.Stop();
            if (this.IsAdornerVisible == false)
            {
                this.HideAdornerBasedOnHideBehavior();
            }
        }
        #endregion //ShowAdornerTimer

        #region AdornerShowState

        /// <summary>
        /// Represents the show state of the adorner.
        /// </summary>
        protected enum AdornerShowState
        {
            /// <summary>
            /// The adorner is visible.
            /// </summary>
            Visible = 0,

            /// <summary>
            /// The adorner is hidden.
            /// </summary>
            Hidden = 1,

            /// <summary>
            /// The adorner is fading in.
            /// </summary>
            FadingIn = 2,

            /// <summary>
            /// The adorner is fading out.
            /// </summary>
            FadingOut = 3,
        }

        #endregion //AdornerShowState
    } 
    #endregion //Private Methods
}
