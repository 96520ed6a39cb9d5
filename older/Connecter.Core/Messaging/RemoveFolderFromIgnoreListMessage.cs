/*
 * Carries one folder name, stored exactly as given and fixed after construction.
 */
namespace Connecter.Messaging
{
    public sealed class RemoveFolderFromIgnoreListMessage
    {
        public string FolderName { get; private set; }

        public RemoveFolderFromIgnoreListMessage(string folderName)
        {
            FolderName = folderName;
        }
    }
}
