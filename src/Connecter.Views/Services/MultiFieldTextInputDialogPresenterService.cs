using Connecter.Composition;
using Connecter.Views;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Services
{
    /// <summary>
    /// Shows the visible fields of the options' fields list in one window. On OK the typed values
    /// are written back into those fields; the result is only the user's choice.
    /// </summary>
    [Export(typeof(IMultiFieldTextInputDialog))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MultiFieldTextInputDialogPresenterService : DispatcherObjectBase<IMultiFieldTextInputDialog>, IMultiFieldTextInputDialog
    {
        [ImportingConstructor]
        public MultiFieldTextInputDialogPresenterService(IDispatcherService dispatcher)
            : base(dispatcher)
        {
        }

        public DialogUserChoice ShowDialog(MultiFieldTextInputDialogOptions options)
        {
            // Created outside the try block: if construction throws, there is no window to close.
            var dialog = new MultiFieldTextInputDialogView(options.FieldsList)
            {
                Owner = EvleVolication.CurrentDCApp.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            try
            {
                dialog.ShowDialog();

                return dialog.UserChoice;
            }
            finally
            {
                dialog.Close();
            }
        }
    }
}
