/*
 * Queues the sync queue presenter's Show through SendWorkAsync at Normal dispatcher priority and
 * returns that work's task.
 */
using System.Threading.Tasks;
using System.Windows.Threading;


namespace Connecter.UI.Items
{
	public static class IVersionControlSyncQueuePresenterServiceExtensions
	{
		public static Task ShowAsync(this IVersionControlSyncQueuePresenterService service)
		{
			return service.SendWorkAsync(() => service.Show(), DispatcherPriority.Normal);
		}
	}
}
