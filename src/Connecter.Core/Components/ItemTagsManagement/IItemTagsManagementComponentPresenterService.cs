/*
 * Presenter that shows tag management for a set of items.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.ItemTagsManagement
{
	public interface IItemTagsManagementComponentPresenterService : IDispatcherObject<IItemTagsManagementComponentPresenterService>
	{
		void Show(IEnumerable<IBaseItem> items);
	}
}
