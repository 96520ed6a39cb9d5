/*
 * Domain event carrying an item and the extension it had before; only the old extension is stored
 * here.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemExtensionChanged : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public FileExtension OldExtension { get; private set; }
		public ItemExtensionChanged(IBaseItem item, FileExtension oldExtension)
		{
			Item = item;
			OldExtension = oldExtension;
		}
	}
}
