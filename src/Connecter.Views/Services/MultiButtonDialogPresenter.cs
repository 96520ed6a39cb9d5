/*
 * Shows a modal dialog with buttons defined by the caller and returns the window's Result once the
 * user has closed it. The window is built from the caption, icon, close-on-click setting and
 * buttons in the options, and it is owned by the main window.
 */
using Connecter.Composition;
using Connecter.Views;
using System.ComponentModel.Composition;
using System.Windows;
using MessageDialog = Connecter.Views.MessageDialogView;

namespace Connecter.Services
{
    /// <summary>
    /// A single shared instance serves every importer of the interface.
    /// </summary>
    [Export(typeof(IMultiButtonDialog))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class MultiButtonDialogPresenter : DispatcherObjectBase<IMultiButtonDialog>, IMultiButtonDialog
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        [ImportingConstructor]
        public MultiButtonDialogPresenter(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Zeigt einen Dialog an.
        /// </summary>
        public MultiButtonDialogResult ShowDialog(MultiButtonDialogOptions options)
        {
            var dialog = new MultiButtonDialogWindow(options.Caption, options.IconID, options.CloseOnButtonClick, options.Buttons)
            {
                Owner = EvleVolication.CurrentDCApp.MainWindow
            };

            // Dialog anzeigen und auf schließen (durch Benutzeraktion) warten.
            dialog.ShowDialog();

            // Result is read only after the modal call returns, and no timeout ever closes this
            // dialog.
            return dialog.Result;
        }
    }
}
