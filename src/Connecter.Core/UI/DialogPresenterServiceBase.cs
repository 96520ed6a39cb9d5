/*
 * A base for services that show a modal WPF window built from an options object. ShowWithWindow
 * asks the overridable CreateWindow for a window. The default CreateWindow returns null, which
 * gives Cancel without raising any event. Otherwise IsDialogOpened is set, the OnDialogOpened hook
 * runs, DialogOpened is raised, and the window is owned by the application's main window and shown
 * modally. When the window closes, the flag is cleared, DialogClosed is raised and then the
 * OnDialogClosed hook runs, in the reverse order of opening.
 */
using Connecter.Services;
using System;
using System.Windows;

namespace Connecter.UI
{
    public abstract class DialogPresenterServiceBase<TPresenter, TOptions> 
        : DispatcherObjectBase<TPresenter> 
        where TPresenter : class, IDispatcherObject
    {
        public event EventHandler DialogOpened;
        public event EventHandler DialogClosed;

        public bool IsDialogOpened { get; private set; }

        protected DialogPresenterServiceBase(IDispatcherService dispatcher)
            :base(dispatcher){}

        protected DialogUserChoice ShowWithWindow(TOptions options)
        {
            var view = CreateWindow(options);
            if (view == null)
                return DialogUserChoice.Cancel;

            IsDialogOpened = true;
            OnDialogOpened();
            RaiseDialogOpened();

            view.Owner = Application.Current.MainWindow;
            // The Closed subscription is made before ShowDialog, so the closing steps run before
            // ShowDialog returns its result.
            view.Closed += OnWindowClosedEventHandler;           

            var result = view.ShowDialog();

            // Only an explicit true maps to OK; false or null from ShowDialog both give Cancel.
            return result.HasValue && result.Value ? DialogUserChoice.OK : DialogUserChoice.Cancel;
        }

        protected virtual Window CreateWindow(TOptions options)
        {
            return null;
        }

        protected void RaiseDialogOpened()
        {
            var handler = DialogOpened;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected void RaiseDialogClosed()
        {
            var handler = DialogClosed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnDialogOpened() {}

        protected virtual void OnDialogClosed() {}

        /// <summary>
        /// The handler removes itself from the window so the window keeps no reference to this
        /// service after closing.
        /// </summary>
        private void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            IsDialogOpened = false;
            ((Window)sender).Closed -= OnWindowClosedEventHandler;   
            RaiseDialogClosed();
            OnDialogClosed();
        }
    }

}
