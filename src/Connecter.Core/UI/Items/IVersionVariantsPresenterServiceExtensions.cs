/*
 * Builds ShowVersionVariantsOptions from an item, a version and its details, then passes it to the
 * service's Show. Show runs either directly on the calling thread or queued through SendWorkAsync
 * at Normal priority.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter;
using Connecter.Model.BusinessObjects;

namespace Connecter.UI.Items
{
	public static class IVersionVariantsPresenterServiceExtensions
	{
		public static void Show(this IVersionVariantsPresenterService service, IBaseItem item, IItemVersion version, IVersionDetails versionDetails)
		{
			service.Show(new ShowVersionVariantsOptions(item, version, versionDetails));
		}

		public static Task ShowAsync(this IVersionVariantsPresenterService service, IBaseItem item, IItemVersion version, IVersionDetails versionDetails)
		{
			// The options object is created inside the queued delegate, when the work actually
			// runs.
			return service.SendWorkAsync((s) => s.Show(new ShowVersionVariantsOptions(item, version, versionDetails)), DispatcherPriority.Normal);
		}
	}
}
