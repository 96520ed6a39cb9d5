/*
 * Domain event carrying an item and the custom image previews removed from it. Item is fixed,
 * while Previews can be replaced.
 */
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
	public class CustomPreviewsRemoved : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public IEnumerable<ICustomImagePreview> Previews { get; set; }
		public CustomPreviewsRemoved(IBaseItem item, IEnumerable<ICustomImagePreview> previews)
		{
			Item = item;
			Previews = previews;
		}
	}
}
