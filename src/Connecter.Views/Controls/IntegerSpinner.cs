namespace Connecter.Controls {
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    /// <summary>
    /// The template must provide PART_IntegerTextBox, PART_IncrementButton and
    /// PART_DecrementButton; all three are used without a null check.
    /// </summary>
    internal class IntegerSpinner : Control {
        private const int Delta = 1;

        private const string PART_IntegerTextBox = "PART_IntegerTextBox";
        private const string PART_IncrementButton = "PART_IncrementButton";
        private const string PART_DecrementButton = "PART_DecrementButton";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(int), typeof(IntegerSpinner), 
            new PropertyMetadata(0, null, CoerceValue));

        public int Value {
            get => (int)GetValue(ValueProperty);
            set {
                // Out-of-range assignments are ignored, not clamped, so stepping past MinValue or
                // MaxValue leaves Value unchanged. Only the CLR setter runs this check; bindings
                // and SetValue go through CoerceValue.
                if (value < this.MinValue || value > this.MaxValue) {
                    return;
                }

                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Clamps values that bypass the CLR setter: with MinValue 0 and MaxValue 10, a bound 15
        /// becomes 10. Changing MinValue or MaxValue later does not run this again, since neither
        /// property registers a callback.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue) {
            IntegerSpinner spinnerControl = d as IntegerSpinner;
            int value = (int)baseValue;

            if (value < spinnerControl.MinValue) {
                return spinnerControl.MinValue;
            }
            else if (value > spinnerControl.MaxValue) {
                return spinnerControl.MaxValue;
            }

            return value;
        }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(int), typeof(IntegerSpinner), 
            new FrameworkPropertyMetadata(int.MinValue));

        public int MinValue {
            get => (int)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(int), typeof(IntegerSpinner), 
            new FrameworkPropertyMetadata(int.MaxValue));

        public int MaxValue {
            get => (int)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(int), typeof(IntegerSpinner), 
            new PropertyMetadata(0));

        public int DefaultValue {
            get => (int)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        public static readonly DependencyProperty IsIncrementingProperty = DependencyProperty.Register(nameof(IsIncrementing), typeof(bool), typeof(IntegerSpinner), 
            new PropertyMetadata(false));

        public bool IsIncrementing {
            get => (bool)GetValue(IsIncrementingProperty);
            set => SetValue(IsIncrementingProperty, value);
        }

        public static readonly DependencyProperty IsDecrementingProperty = DependencyProperty.Register(nameof(IsDecrementing), typeof(bool), typeof(IntegerSpinner), 
            new PropertyMetadata(false));

        public bool IsDecrementing {
            get => (bool)GetValue(IsDecrementingProperty);
            set => SetValue(IsDecrementingProperty, value);
        }

        private Button mIncrementButton;
        private Button mDecrementButton;
        private IntegerInputTextBox mIntegerTextBox;

        // CLR wrapper for supporting XAML instantiation.
        public IntegerSpinner() {

            // Hook to control's events to make it work as a decent control.
            Loaded += this.OnLoadedEventHandler;
            Unloaded += this.OnUnloadedEventHandler;
        }

        /// <summary>
        /// Called when the control has been created and the template has been applied.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Find children of the template.
            mIncrementButton = this.FindChildByName<Button>(PART_IncrementButton);
            mDecrementButton = this.FindChildByName<Button>(PART_DecrementButton);
            mIntegerTextBox = this.FindChildByName<IntegerInputTextBox>(PART_IntegerTextBox);

            // Hook to children's events to make the control work.
            mIntegerTextBox.PreviewKeyDown += this.OnIntegerTextBoxPreviewKeyDownEventHandler;
            mIntegerTextBox.GotFocus += this.OnIntegerTextBoxGotFocusEventHandler;

            HookToEvents();
        }

        /// <summary>
        /// Hooks to events.
        /// </summary>
        private void HookToEvents() {
            // Preview events are used because Button marks the bubbling mouse-down as handled.
            mIncrementButton.PreviewMouseLeftButtonDown += this.OnIncementButtonMouseDownEventHandler;
            mDecrementButton.PreviewMouseLeftButtonDown += this.OnDecrementButtonMouseDownEventHandler;
        }

        /// <summary>
        /// Runs the increment value.
        /// </summary>
        private void RunIncrementValue() {
            RunUpdateValue(Delta);
        }

        /// <summary>
        /// Runs the decrement value.
        /// </summary>
        private void RunDecrementValue() {
            RunUpdateValue(-Delta);
        }

        /// <summary>
        /// Runs the update value.
        /// </summary>
        /// <param name="delta">The delta.</param>
        private void RunUpdateValue(int delta) {
            // Each press gets its own action, with its own loop and its own mouse-up subscription.
            UpdateValueAction runner = new UpdateValueAction(this, delta);
            runner.Run();
        }

        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e) {
            // Detaches itself, so the focus hand-off runs only on the first Loaded.
            this.Loaded -= this.OnLoadedEventHandler;

            // If focus already sits inside the control, move it to the text box so typed digits go
            // there.
            if (this.HasEffectiveKeyboardFocus) {
                mIntegerTextBox.Focus();
            }
        }

        /// <summary>
        /// Called when the control is unloaded.
        /// </summary>
        private void OnUnloadedEventHandler(object sender, RoutedEventArgs e) {
            this.Unloaded -= this.OnUnloadedEventHandler;
            this.Loaded += this.OnReloadedEventHandler;

            // Unhook from events.
            mIntegerTextBox.GotFocus -= this.OnIntegerTextBoxGotFocusEventHandler;
            mIncrementButton.PreviewMouseLeftButtonDown -= this.OnIncementButtonMouseDownEventHandler;
            mDecrementButton.PreviewMouseLeftButtonDown -= this.OnDecrementButtonMouseDownEventHandler;
        }

        /// <summary>
        /// Called when the control is loaded again after being unloaded.
        /// </summary>
        private void OnReloadedEventHandler(object sender, RoutedEventArgs e) {
            this.Loaded -= this.OnReloadedEventHandler;
            this.Unloaded += this.OnUnloadedEventHandler;

            // Hook to events again.
            mIntegerTextBox.GotFocus += this.OnIntegerTextBoxGotFocusEventHandler;
            HookToEvents();
        }

        /// <summary>
        /// Called when the integer textbox got focus.
        /// </summary>
        private void OnIntegerTextBoxGotFocusEventHandler(object sender, RoutedEventArgs e) {
            // Ensure that the entire content is selected.
            mIntegerTextBox.SelectAll();
        }

        /// <summary>
        /// Called when the integer textbox previews the key down keyboard event.
        /// </summary>
        private void OnIntegerTextBoxPreviewKeyDownEventHandler(object sender, KeyEventArgs e) {
            // An equality test, so only Ctrl alone counts; Ctrl+Shift+Up or Ctrl+Alt+Down does not
            // step the value.
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                if (e.Key == Key.Up) {
                    this.Value += Delta;
                    e.Handled = false;
                }
                else if (e.Key == Key.Down) {
                    this.Value -= Delta;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when the incement button gets mouse down.
        /// </summary>
        private void OnIncementButtonMouseDownEventHandler(object sender, MouseButtonEventArgs e) {
            RunIncrementValue();
        }

        /// <summary>
        /// Called when the decrement button gets mouse down.
        /// </summary>
        private void OnDecrementButtonMouseDownEventHandler(object sender, MouseButtonEventArgs e) {
            RunDecrementValue();
        }

        private class UpdateValueAction {
            private const double IncrementDelayStep = 0.025;
            private const double IncrementDelayInSeconds = 0.2;

            private const double InitialDelay = 0.6;
            private const int IncreaseSpeedIterationCount = 3;

            private readonly IntegerSpinner mControl;
            private readonly int mDelta;
            private double mDelay = IncrementDelayInSeconds;

            // NOTE: Declared as volatile to let other threads to run as faster as possible.
            //       Improve responsive behavior.
            private volatile bool mIsRunning;

            public UpdateValueAction(IntegerSpinner control, int delta) {
                mControl = control;
                mDelta = delta;
            }

            /// <summary>
            /// Each await resumes on the WPF dispatcher, so Value always changes on the UI thread.
            /// The loop ends only when the mouse-up reaches the button that started it.
            /// </summary>
            public async void Run() {

                SetPropertiesAndHookToEvents();

                mIsRunning = true;

                int counter = 0;

                // The flag is read only after the wait, so a release during a wait ends the loop
                // without one more step.
                while (mIsRunning) {

                    counter++;

                    // At a limit the step is dropped by Value's setter, but the loop keeps running
                    // until release.
                    UpdateValue();

                    if (counter == 1) {
                        await Task.Delay(TimeSpan.FromSeconds(InitialDelay));
                    }
                    else {
                        await Task.Delay(TimeSpan.FromSeconds(mDelay)); 
                    }

                    // Every third step shortens the wait by 0.025 s. Steps 1 to 3 wait 0.6, 0.2
                    // and 0.2 s, steps 4 to 6 wait 0.175 s, and after step 21 the wait stays at
                    // 0.025 s, about 40 steps per second.
                    if (counter % IncreaseSpeedIterationCount == 0) {
                        // Subtracting 0.025 seven times from 0.2 in double arithmetic need not
                        // give exactly 0.025, so this test alone cannot hold the floor; the clamp
                        // below does.
                        if (mDelay != IncrementDelayStep) {
                            mDelay -= IncrementDelayStep;

                            // Ensure that the value not too low.
                            if (mDelay < IncrementDelayStep) {
                                mDelay = IncrementDelayStep;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sets the properties and hooks to events.
            /// </summary>
            private void SetPropertiesAndHookToEvents() {
                // The sign of mDelta picks the button. IsIncrementing or IsDecrementing stays true
                // until that button is released.
                if (mDelta > 0) {
                    mControl.IsIncrementing = true;
                    mControl.mIncrementButton.PreviewMouseLeftButtonUp += this.OnButtonMouseUpEventHandler;
                }
                else {
                    mControl.IsDecrementing = true;
                    mControl.mDecrementButton.PreviewMouseLeftButtonUp += this.OnButtonMouseUpEventHandler;
                }
            }

            /// <summary>
            /// Updates value.
            /// </summary>
            private void UpdateValue() {
                mControl.Value += mDelta;
            }

            /// <summary>
            /// Stops this instance.
            /// </summary>
            private void Stop() {
                mIsRunning = false;

                if (mDelta > 0) { 
                    mControl.IsIncrementing = false;
                }
                else {
                    mControl.IsDecrementing = false;
                }
            }

            /// <summary>
            /// Called when the increment button gets mouse up.
            /// </summary>
            private void OnButtonMouseUpEventHandler(object sender, MouseButtonEventArgs e) {
                // Unhooking keeps this finished action from reacting to later releases of the same
                // button.
                UIElement control = (UIElement)sender;

                // Unhook from the event.
                control.PreviewMouseLeftButtonUp -= this.OnButtonMouseUpEventHandler;

                // Stop the updating the value.
                Stop();
            }
        }
    }
}
