/*
 * Gives the shared custom property definition presenter awaitable wrappers that run Show or
 * ShowForUpdate through SendWorkAsync at Normal dispatcher priority.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public static class IAddSharedCustomPropertyDefinitionPresenterServiceExtensions
    {
        public static Task ShowAsync(this IAddSharedCustomPropertyDefinitionPresenterService presenter)
        {
            return presenter.SendWorkAsync(() => presenter.Show(), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The definition is captured by the lambda and handed to ShowForUpdate when the queued
        /// work runs.
        /// </summary>
        public static Task ShowForUpdateAsync(this IAddSharedCustomPropertyDefinitionPresenterService presenter, ISharedCustomPropertyDefinition definition)
        {
            return presenter.SendWorkAsync(() => presenter.ShowForUpdate(definition), DispatcherPriority.Normal);
        }
    }
}
