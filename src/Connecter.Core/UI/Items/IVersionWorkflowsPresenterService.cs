/*
 * Dialog presenter whose ShowAsync shows version workflows for the given options and returns a
 * Task to await.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
	public interface IVersionWorkflowsPresenterService
		: IDispatcherObject<IVersionWorkflowsPresenterService>, IDialogPresenterService
	{
		Task ShowAsync(ShowVersionWorkflowsOptions options);
	}
}
