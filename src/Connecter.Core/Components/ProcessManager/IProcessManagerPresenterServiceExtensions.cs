/*
 * Gives the process manager an awaitable Show: it passes Show() to the service's SendWorkAsync at
 * normal dispatcher priority and returns that task.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.ProcessManager
{
    public static class IProcessManagerPresenterServiceExtensions
    {
        public static Task ShowAsync(this IProcessManagerPresenterService processManagerPresenterService)
        {
            return processManagerPresenterService.SendWorkAsync(() => processManagerPresenterService.Show(), DispatcherPriority.Normal);
        }
    }
}
