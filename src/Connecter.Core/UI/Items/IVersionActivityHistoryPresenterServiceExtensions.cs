/*
 * Bundles an item and a version into VersionActivityHistoryOptions and forwards it to the
 * service's options-based ShowAsync or ShowCommentsAsync, returning that task unchanged.
 */
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
	public static class IVersionActivityHistoryPresenterServiceExtensions
	{
		public static Task ShowAsync(this IVersionActivityHistoryPresenterService service, IBaseItem item, IVersionDetails version)
		{
			return service.ShowAsync(new VersionActivityHistoryOptions(item, version));
		}

		public static Task ShowCommentsAsync(this IVersionActivityHistoryPresenterService service, IBaseItem item, IVersionDetails version)
		{
			return service.ShowCommentsAsync(new VersionActivityHistoryOptions(item, version));
		}
	}
}
