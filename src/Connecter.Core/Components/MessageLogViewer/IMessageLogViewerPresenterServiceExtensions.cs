/*
 * Gives the message log viewer an awaitable Show: it passes service.Show(log) to the service's
 * SendWorkAsync at normal dispatcher priority and returns that task.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.MessageLogViewer
{
    public static class IMessageLogViewerPresenterServiceExtensions
    {
        public static Task ShowAsync(this IMessageLogViewerPresenterService service, IReadOnlyMessageLog log)
        {
            return service.SendWorkAsync(() => service.Show(log), DispatcherPriority.Normal);
        }
    }
}
