/*
 * Factory that reports whether it supports an item and creates a cancellable display info provider
 * for it.
 */
using Connecter.Model.BusinessObjects;
using System.Threading;

namespace Connecter.UI.Items
{
	public interface IItemDisplayInfoProviderFactory
	{
		string Title { get; }
		bool SupportsItem(IBaseItem item);
		IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation);
	}
}
