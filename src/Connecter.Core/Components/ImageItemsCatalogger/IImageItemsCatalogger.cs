/*
 * Catalogues image items with progress reporting, and exposes HasLastOperations alongside an undo
 * call.
 */
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
	public interface IImageItemsCatalogger
	{
		bool HasLastOperations { get; }

		Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms, System.IProgress<IImageItemsCataloggerProgressInfo> progress);

		Task UndoLastOperationsAsync();
	}
}
