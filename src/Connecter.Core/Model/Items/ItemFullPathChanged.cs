/*
 * Domain event pairing an item with the FilePath it had before, both set only in the constructor.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemFullPathChanged : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public FilePath OldItemPath { get; private set; }

		public ItemFullPathChanged(IBaseItem item, FilePath oldItemPath)
		{
			Item = item;
			OldItemPath = oldItemPath;
		}
	}
}
