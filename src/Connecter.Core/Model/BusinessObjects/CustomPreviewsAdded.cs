/*
 * Domain event carrying an item and the custom image previews added to it. Item is fixed, while
 * Previews can be replaced.
 */
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
	public class CustomPreviewsAdded : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public IEnumerable<ICustomImagePreview> Previews { get; set; }
		public CustomPreviewsAdded(IBaseItem item, IEnumerable<ICustomImagePreview> previews)
		{
			Item = item;
			Previews = previews;
		}
	}
}
