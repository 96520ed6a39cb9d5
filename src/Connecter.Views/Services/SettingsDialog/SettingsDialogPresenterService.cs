/*
 * Shows the settings window modally, centred over the application's main window, and reports the
 * user's choice. ShowDialog builds the window through CreateDialog and blocks until it closes.
 * Only when it closes with true does the window's UpdateSettings run before Ok is returned. Both
 * Ok and Cancel results carry the same options.Settings object that was passed in.
 */
using Connecter.Views;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Services.SettingsDialog
{
    /// <summary>
    /// A Shared creation policy makes the composition container hand every importer of
    /// ISettingsDialog one common instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISettingsDialog))]
    internal class SettingsDialogPresenterService : DispatcherObjectBase<ISettingsDialog>, ISettingsDialog
    {
        private readonly IMessageDialog mMessageDialog;

        #region Constructors

        [ImportingConstructor]
        public SettingsDialogPresenterService(IDispatcherService dispatcher, IMessageDialog messageDialog) : base(dispatcher)
        {
            mMessageDialog = messageDialog;
        }

        #endregion

        #region IDialog implementation

        public SettingsDialogResult ShowDialog(SettingsDialogOptions options)
        {
            var dialog = CreateDialog(options);

            var result = dialog.ShowDialog();
            // Window.ShowDialog returns a nullable bool, so false and null both count as Cancel,
            // and the settings are then not updated.
            if (result != true)
                return new SettingsDialogResult(DialogUserChoice.Cancel, options.Settings);

            dialog.UpdateSettings();
            return new SettingsDialogResult(DialogUserChoice.Ok, options.Settings);
        }

        #endregion

        #region Private Methods

        private SettingsDialogWindow CreateDialog(SettingsDialogOptions options)
        {
            return new SettingsDialogWindow(mMessageDialog, options)
            {
                Owner = EvleVolication.CurrentDCApp.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };
        }
        #endregion
    }
}
