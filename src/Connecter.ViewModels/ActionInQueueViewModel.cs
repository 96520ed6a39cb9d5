/*
 * Non-generic base for queue rows; it adds nothing to its base class.
 */
namespace Connecter.ViewModels
{
	internal class ActionInQueueViewModel : VirtualizedDataGridRowViewModelBase
	{
	}
}
