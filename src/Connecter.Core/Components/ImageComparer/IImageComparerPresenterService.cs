/*
 * Preview tool presenter that checks whether an item's image can be compared and compares it with
 * chosen items.
 */
using System.Collections.Generic;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.ImageComparer
{
	public interface IImageComparerPresenterService : IPreviewToolPresenterService
	{
		bool CanCompareImage(IBaseItem item);

		void CompareImages(IBaseItem item, IEnumerable<ItemSupplyResult> selectedItems);
	}
}
