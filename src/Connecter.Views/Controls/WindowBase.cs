/*
 * Base window that ties the WPF window lifecycle and input to view-model interfaces found on
 * DataContext. On the first Loaded event it subscribes to the VM's close, show and hide requests,
 * tells the VM the window opened and runs its Initialize step. Closing asks the VM whether to
 * proceed; after the close it notifies the VM, unsubscribes and disposes it. Activation changes
 * are forwarded too. Mouse and key overrides first offer each event to the TryDispatch helpers;
 * when one returns true, the event is marked handled and the base handler is skipped, unless
 * mPropagateHandledInputEvents is set. Each VM hook is optional: a DataContext that doesn't
 * implement an interface is skipped.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.ViewModels;

namespace Connecter.Controls
{
    /// <summary>
    /// This is a base class for all windows which want to support commands, event bubbling and
    /// proper interacting with VMs.
    /// </summary>
    public class WindowBase : ChromelessWindow
    {
        #region Data members

        /// <summary>
        /// When false (the default), an input event whose dispatch returns true is marked handled
        /// and the base handler is skipped; when true, the base handler still runs after dispatch
        /// and Handled is not set here.
        /// </summary>
        protected bool mPropagateHandledInputEvents;

        #endregion // Data members

        public WindowBase()
        {
            // Routes ApplicationCommands.Close raised inside the window to CloseCommandExecute,
            // which derived windows can override.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));

            // VM wiring waits for Loaded, so whatever DataContext is assigned before Loaded,
            // including from XAML, is the one wired up.
            this.Loaded += OnLoadedEventHandler;
        }

        #region Private Methods

        /// <summary>
        /// Subscribes to the VM events from the view.
        /// </summary>
        private void HookToVMEvents()
        {
            // DataContext is read once here; a later DataContext change is not hooked.
            var closeRequestVM = DataContext as ICloseRequestViewModel;
            if (closeRequestVM != null)
            {
				closeRequestVM.CloseRequest.Raised += OnCloseRequestRaisedEventHandler;
            }

		    var windowAwareVM = DataContext as IWindowAwareViewModel;
		    if (windowAwareVM != null)
		    {
				windowAwareVM.ShowWindowRequest.Raised	+= OnShowWindowRequestRaisedEventHandler;
				windowAwareVM.HideWindowRequest.Raised	+= OnHideWindowRequestRaisedEventHandler;
		    }
        }

        /// <summary>
        /// Called on closing the window to unsubscribe from the VM events and avoid memory leaks.
        /// </summary>
        private void UnhookFromVMEvents()
        {
            // Reads DataContext again, so handlers are removed from whatever object is the
            // DataContext at close time.
            var closeRequestVM = DataContext as ICloseRequestViewModel;
            if (closeRequestVM != null)
            {
				closeRequestVM.CloseRequest.Raised -= OnCloseRequestRaisedEventHandler;
            }

		    var windowAwareVM = DataContext as IWindowAwareViewModel;
		    if (windowAwareVM != null)
		    {
				windowAwareVM.ShowWindowRequest.Raised -= OnShowWindowRequestRaisedEventHandler;
				windowAwareVM.HideWindowRequest.Raised -= OnHideWindowRequestRaisedEventHandler;
			}
        }

        private void InitializeViewModel()
        {
            var initializable = DataContext as IInitializableViewModel;
            if (initializable != null)
            {
                initializable.Initialize();
            }
        }

		private void NotifyVMForOpening()
		{
			var windowAwareVM = DataContext as IWindowAwareViewModel;
			if (windowAwareVM != null)
			{
				windowAwareVM.OnWindowOpened();
			}
		}

        private void NotifyVMForClosing(CancelEventArgs e)
        {
            var windowAwareVM = DataContext as IWindowAwareViewModel;
            if (windowAwareVM != null)
            {
                // A false answer cancels the close; a true answer clears any Cancel set earlier by
                // Closing subscribers in base.OnClosing. A DataContext that isn't window-aware
                // leaves Cancel untouched.
                bool willClose = windowAwareVM.OnWindowClosing();
                e.Cancel = !willClose;
            }
        }

	    private void NotifyVMForClosed()
	    {
			var windowAwareVM = DataContext as IWindowAwareViewModel;
			if (windowAwareVM != null)
			{
				windowAwareVM.OnWindowClosed();
			}
		}

        protected void FocusWithDelay()
        {
            // Waits 0.3 seconds, then sets both logical and keyboard focus on the window; the
            // delay is not awaited, so the caller returns at once.
            Task.Delay(TimeSpan.FromSeconds(0.3)).CaptureContext().WhenDone(() => 
            {
                Focus();
                Keyboard.Focus(this);
            });
        }

		private void DisposeVM()
		{
			// Only DataContexts deriving from BaseViewModel are disposed; any other object is left
			// alone.
			var disposableVM = DataContext as BaseViewModel;
			if (disposableVM != null)
			{
				disposableVM.Dispose();
			}
		}
		#endregion // Private methods

		#region Virtual Methods

        /// <summary>
        /// This code will be executed when the window is loaded.
        /// </summary>
        protected virtual void OnLoaded(RoutedEventArgs e)
        {
        }

        #endregion // Virtual Methods

        #region Overrides

        protected override void OnClosing(CancelEventArgs e)
        {            
            base.OnClosing(e);
            // Runs after base.OnClosing, so the VM decides last and its answer overwrites Cancel.
            NotifyVMForClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Order matters: the VM hears OnWindowClosed while still subscribed and undisposed,
            // then its handlers are removed, and Dispose comes last.
            NotifyVMForClosed();
            UnhookFromVMEvents();
            DisposeVM();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            var windowAwareVM = DataContext as IWindowAwareViewModel;
            if (windowAwareVM != null)
            {
                windowAwareVM.OnWindowActivated();
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            var windowAwareVM = DataContext as IWindowAwareViewModel;
            if (windowAwareVM != null)
            {
                windowAwareVM.OnWindowDeactivated();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only the middle button is dispatched here; any other button falls through to
            // base.OnMouseDown.
            if (e.ChangedButton == MouseButton.Middle)
            {
                bool hasSubscribers = this.TryDispatchMouseMiddleButtonDown(e);
                // Example: a true dispatch result with the flag false marks the event handled and
                // returns, so base.OnMouseDown never runs; with the flag true, base still runs.
                if (hasSubscribers && mPropagateHandledInputEvents == false)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                bool hasSubscribers = this.TryDispatchMouseMiddleButtonUp(e);
                if (hasSubscribers && mPropagateHandledInputEvents == false)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseMove(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseLeftButtonDown(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseLeftButtonUp(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseRightButtonDown(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                // hasSubscribers is always true inside this branch, so this sets Handled to true,
                // as the other overrides do.
                e.Handled = hasSubscribers;
                return;
            }

            base.OnMouseRightButtonDown(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseRightButtonUp(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = hasSubscribers;
                return;
            }

            base.OnMouseRightButtonUp(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            bool hasSubscribers = this.TryDispatchMouseWheel(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseWheel(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Input whose original source is an IKeyboardInputTarget is left alone: no dispatch,
            // no change to Handled and no call to base.OnKeyDown.
            if (e.OriginalSource is IKeyboardInputTarget)
            {
                return;
            }

            bool hasSubscribers = this.TryDispatchKeyDown(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Same exclusion as OnKeyDown, applied to key releases.
            if (e.OriginalSource is IKeyboardInputTarget)
            {
                return;
            }

            bool hasSubscribers = this.TryDispatchKeyUp(e);
            if (hasSubscribers && mPropagateHandledInputEvents == false)
            {
                e.Handled = true;
                return;
            }

            base.OnKeyUp(e);
        }
        #endregion // Overrides

        #region Command Handlers

        protected virtual void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {            
            // Close goes through the normal OnClosing path, so a window-aware VM can still cancel
            // it.
            this.Close();
        }

        #endregion Command Handlers

        #region Event Handlers

        /// <summary>
        /// Internal handler for the loaded event of the window.
        /// </summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the wiring below runs once even if Loaded is raised again.
            this.Loaded -= OnLoadedEventHandler;
            // Handlers are attached before OnWindowOpened and Initialize, so requests raised
            // during those calls are already received; the virtual OnLoaded runs last, after the
            // VM is initialized.
            this.HookToVMEvents();
			this.NotifyVMForOpening();
            this.InitializeViewModel();
            this.OnLoaded(e);
        }

        /// <summary>
        /// The window listens for the VM Close event. When the event is raised, execute this handler.
        /// </summary>
		private void OnCloseRequestRaisedEventHandler(object sender, EventArgs e)
        {
			// sender must implement ICloseRequestViewModel; the handler is removed first, so a
			// repeated request cannot queue a second Close.
			ICloseRequestViewModel closeableViewModel = (ICloseRequestViewModel) sender;
			closeableViewModel.CloseRequest.Raised -= OnCloseRequestRaisedEventHandler;
			// Close is queued on the dispatcher rather than called inline, so it runs after the VM
			// finishes raising the request.
			this.Dispatcher.BeginInvoke(() => { this.Close(); });
        }
		
		private void OnHideWindowRequestRaisedEventHandler(object sender, EventArgs e)
        {
	        // Hiding keeps the window open, so a later show request makes the same window visible
	        // again.
	        this.Visibility = Visibility.Hidden;
		}

		private void OnShowWindowRequestRaisedEventHandler(object sender, EventArgs e)
        {
			this.Visibility = Visibility.Visible;
		}
	
		/// <summary>
		/// The sender must be a Thumb. Its cursor picks the axis: SizeWE gives width, SizeNS gives
		/// height, SizeNWSE gives both. E.g. width 400, change -300, MinWidth 250 gives 250. The
		/// shown size is the start, so a window without a set Width or Height (NaN) resizes too.
		/// </summary>
		public void OnThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs e)
		{
			var thumb = sender as Thumb;

			if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
			{
				Width = Math.Max(ActualWidth + e.HorizontalChange, MinWidth);
			}

			if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
			{
				Height = Math.Max(ActualHeight + e.VerticalChange, MinHeight);
			}
		}
	    #endregion // Event Handlers
    }
}
