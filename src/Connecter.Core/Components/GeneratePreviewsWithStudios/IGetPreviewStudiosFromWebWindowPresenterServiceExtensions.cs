/*
 * Gives the preview-studios-from-web window presenter an awaitable ShowAsync that runs its Show
 * call through SendWorkAsync at Normal dispatcher priority.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    public static class IGetPreviewStudiosFromWebWindowPresenterServiceExtensions
    {
        public static Task ShowAsync(this IGetPreviewStudiosFromWebWindowPresenterService service)
        {
            return service.SendWorkAsync(() => service.Show(), DispatcherPriority.Normal);
        }
    }
}
