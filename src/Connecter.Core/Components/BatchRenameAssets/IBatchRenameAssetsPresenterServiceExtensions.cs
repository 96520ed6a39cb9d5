/*
 * Shows the batch rename presenter for the given assets by queuing Show through SendWorkAsync at
 * normal dispatcher priority. The task that comes back is the one SendWorkAsync returns.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Components.BatchRenameAssets
{
	public static class IBatchRenameAssetsPresenterServiceExtensions
	{
		public static Task ShowAsync(this IBatchRenameAssetsPresenterService presenter, IEnumerable<IBaseItem> assets)
		{
			return presenter.SendWorkAsync(() => presenter.Show(assets), DispatcherPriority.Normal);
		}
	}
}
