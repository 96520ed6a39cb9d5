/*
 * Domain event for a file moved in the file system, holding the old and new paths as FilePath
 * values.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemMovedInFS : IDomainEvent
	{
		public FilePath OldItemFilePath { get; private set; }
		public FilePath NewItemFilePath { get; private set; }

		/// <summary>
		/// Both strings go through FilePath.Create. The other constructor stores the given FilePath
		/// values unchanged.
		/// </summary>
		public ItemMovedInFS(string oldItemFullFilePath, string newItemFilePath)
		{
			OldItemFilePath = FilePath.Create(oldItemFullFilePath);
			NewItemFilePath = FilePath.Create(newItemFilePath);
		}

		public ItemMovedInFS(FilePath oldItemFilePath, FilePath newItemFilePath)
		{
			OldItemFilePath = oldItemFilePath;
			NewItemFilePath = newItemFilePath;
		}
	}
}
