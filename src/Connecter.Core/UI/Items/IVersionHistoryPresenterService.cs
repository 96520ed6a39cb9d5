/*
 * Version history presenter that raises item-carrying events when history opens and closes. It can
 * check whether history is eligible or already showing for an item, and can show it for an item.
 */
using Connecter.Model.BusinessObjects;
using Connecter.UI.Items;
using sybelio;

namespace Connecter.UI.Items
{
	public interface IVersionHistoryPresenterService : IDispatcherObject<IVersionHistoryPresenterService>
	{
		event SingleValueArgsEventHandler<IBaseItem> VersionHistoryOpened;
		event SingleValueArgsEventHandler<IBaseItem> VersionHistoryClosed;

		bool IsShowing(IBaseItem item);
		bool CanShowFor(IBaseItem item);

		void Show(IBaseItem item);
	}
}
