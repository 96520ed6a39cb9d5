/*
 * Carries the item whose previews are loaded, cast to BaseItem; other IBaseItem types throw.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Previews
{
	internal class LoadItemPreviewsActionParams
	{
		public BaseItem Item
		{
			get;
			private set;
		}

		public LoadItemPreviewsActionParams(IBaseItem item)
		{
			Item = (BaseItem)item;
		}
	}
}
