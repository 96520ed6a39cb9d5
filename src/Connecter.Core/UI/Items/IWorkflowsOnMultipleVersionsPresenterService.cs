/*
 * Dialog presenter that shows workflows across multiple versions and returns the user's
 * DialogUserChoice synchronously.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
	public interface IWorkflowsOnMultipleVersionsPresenterService
		: IDispatcherObject<IWorkflowsOnMultipleVersionsPresenterService>, IDialogPresenterService
	{
		Connecter.Services.DialogUserChoice Show(WorkflowsOnMultipleVersionsDialogOptions options);
	}
}
