/*
 * Queues the version history presenter's Show for one item through SendWorkAsync at Normal
 * priority and returns the resulting task.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
	public static class IVersionHistoryPresenterServiceExtensions
	{
		public static Task ShowAsync(this IVersionHistoryPresenterService service, IBaseItem item)
		{
			return service.SendWorkAsync((s) => s.Show(item), DispatcherPriority.Normal);
		}
	}
}
