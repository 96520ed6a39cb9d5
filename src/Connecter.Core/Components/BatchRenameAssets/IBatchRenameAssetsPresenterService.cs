/*
 * Shows batch rename for the given assets; it is also an IDispatcherObject over its own type.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Components.BatchRenameAssets
{
	public interface IBatchRenameAssetsPresenterService : IDispatcherObject<IBatchRenameAssetsPresenterService>
	{
		void Show(IEnumerable<IBaseItem> assets);
	}
}
