/*
 * An immutable message carrying one folder name, fixed at construction.
 */
namespace Connecter.Messaging
{
	public sealed class RemoveFolderFromIgnoreListMessage
	{
		public string FolderName { get; private set; }
		public RemoveFolderFromIgnoreListMessage(string folderName)
		{
			this.FolderName = folderName;
		}
	}
}
