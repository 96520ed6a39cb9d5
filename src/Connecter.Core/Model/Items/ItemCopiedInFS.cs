/*
 * Domain event for a file copied in the file system, carrying the source and destination as
 * FilePath values.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemCopiedInFS : IDomainEvent
	{
		public FilePath SourceItemFilePath { get; private set; }
		public FilePath DestinationItemFilePath { get; private set; }

		/// <summary>
		/// Both strings go through FilePath.Create. The FilePath overload below stores the given
		/// values unchanged.
		/// </summary>
		public ItemCopiedInFS(string sourceItemFilePath, string destinationItemFilePath)
		{
			SourceItemFilePath = FilePath.Create(sourceItemFilePath);
			DestinationItemFilePath = FilePath.Create(destinationItemFilePath);
		}

		public ItemCopiedInFS(FilePath sourceItemFilePath, FilePath destinationItemFilePath)
		{
			SourceItemFilePath = sourceItemFilePath;
			DestinationItemFilePath = destinationItemFilePath;
		}
	}
}
