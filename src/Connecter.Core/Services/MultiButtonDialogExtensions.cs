/*
 * Gives the multi-button dialog an awaitable entry point by passing its synchronous ShowDialog to
 * SendWorkAsync at Normal priority and returning that task.
 */
using sybelio;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
    public static class MultiButtonDialogExtensions
    {
        public static Task<MultiButtonDialogResult> ShowDialogAsync(
                   this IMultiButtonDialog dialog,
                   MultiButtonDialogOptions options)
        {
            return dialog.SendWorkAsync(() => dialog.ShowDialog(options), DispatcherPriority.Normal);
        }
    }
}
