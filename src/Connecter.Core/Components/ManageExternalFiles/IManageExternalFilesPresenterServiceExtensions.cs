/*
 * Adds ShowAsync, which queues the presenter's Show call through SendWorkAsync at normal
 * dispatcher priority and returns that task.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.ManageExternalFiles
{
    public static class IManageExternalFilesPresenterServiceExtensions
    {
        public static Task ShowAsync(this IManageExternalFilesPresenterService presenter, ManageExternalFilesParams prms)
        {
            return presenter.SendWorkAsync(() => presenter.Show(prms), DispatcherPriority.Normal);
        }
    }
}
