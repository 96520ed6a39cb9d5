/*
 * Dialog presenter with asynchronous entry points for activity history and for comments, both
 * taking the same options type.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
	public interface IVersionActivityHistoryPresenterService : IDispatcherObject<IVersionActivityHistoryPresenterService>, IDialogPresenterService
	{
		Task ShowAsync(VersionActivityHistoryOptions options);
		Task ShowCommentsAsync(VersionActivityHistoryOptions options);
	}
}
