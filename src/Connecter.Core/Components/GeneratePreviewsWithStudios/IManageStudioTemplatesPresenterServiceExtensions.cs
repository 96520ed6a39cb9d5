/*
 * Gives the studio-templates presenter an awaitable ShowAsync that passes the template sequence to
 * Show inside SendWorkAsync at Normal dispatcher priority; the sequence itself is captured, not
 * enumerated here.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    public static class IManageStudioTemplatesPresenterServiceExtensions
    {
        public static Task ShowAsync(this IManageStudioTemplatesPresenterService service, IEnumerable<IRenderWithStudioTemplate> templates)
        {
            return service.SendWorkAsync(() => service.Show(templates), DispatcherPriority.Normal);
        }
    }
}
