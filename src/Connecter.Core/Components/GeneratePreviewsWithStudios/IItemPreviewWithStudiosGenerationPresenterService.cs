/*
 * Presenter for the studio preview generation UI: a format support check and an asynchronous Show
 * for a set of items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public interface IItemPreviewWithStudiosGenerationPresenterService : IDispatcherObject<IItemPreviewWithStudiosGenerationPresenterService>
	{
		bool SupportsFormat(FileExtension format);

		Task ShowAsync(IEnumerable<IBaseItem> items);
	}
}
