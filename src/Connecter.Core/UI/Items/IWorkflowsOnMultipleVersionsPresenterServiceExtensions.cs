/*
 * Shows the workflows-on-multiple-versions dialog for the given items. It wraps the items in
 * dialog options and queues the Show call through SendWorkAsync at normal dispatcher priority,
 * returning the task that SendWorkAsync gives back.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
    public static class IWorkflowsOnMultipleVersionsPresenterServiceExtensions
    {
        public static Task ShowAsync(
            this IWorkflowsOnMultipleVersionsPresenterService service,
            IEnumerable<IBaseItem> items)
            => service.SendWorkAsync(
                () => service.Show(
                    new WorkflowsOnMultipleVersionsDialogOptions(items)),
                DispatcherPriority.Normal);
    }
}
