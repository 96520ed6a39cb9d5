/*
 * Wraps an item and its version details in ShowVersionWorkflowsOptions and forwards them to the
 * service's options-based ShowAsync, returning its task.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
	public static class IVersionWorkflowsPresenterServiceExtensions
	{
		public static Task ShowAsync(this IVersionWorkflowsPresenterService service, IBaseItem item, IVersionDetails version)
		{
			return service.ShowAsync(new ShowVersionWorkflowsOptions(item, version));
		}
	}
}
