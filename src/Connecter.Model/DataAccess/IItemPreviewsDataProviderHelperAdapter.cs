/*
 * Declares how a single PreviewEntity is added or deleted, one preview per call.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
	public interface IItemPreviewsDataProviderHelperAdapter
	{
		void Add(PreviewEntity preview);
		void Delete(PreviewEntity preview);
	}
}
