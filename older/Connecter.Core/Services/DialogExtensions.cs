/*
 * Adds awaitable showing to dialogs. Each call casts the dialog to IDispatcherObject and queues
 * its ShowDialog at Normal priority; the typed overload returns the dialog result through the
 * task.
 */
#region Directives

using System.Threading.Tasks;
using System.Windows.Threading;

#endregion

namespace Connecter.Services {
    public static class DialogExtensions {
        public static Task ShowDialogAsync(this IDialog dialog) {
            // A dialog that does not implement IDispatcherObject makes this cast throw
            // InvalidCastException.
            return ((IDispatcherObject) dialog).SendWorkAsync(
                () => {
                    dialog.ShowDialog();
                },
                DispatcherPriority.Normal);
        }

        public static Task<TDialogResult> ShowDialogAsync <TDialogResult>(this IDialog <TDialogResult> dialog) {
            return ((IDispatcherObject) dialog).SendWorkAsync(
                () => dialog.ShowDialog(),
                DispatcherPriority.Normal);
        }
    }
}
