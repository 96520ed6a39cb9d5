using Connecter.IO;

namespace Connecter.UI
{
    /// <summary>
    /// Message to request going to a specific item file/folder
    /// </summary>
    public class LocateItemMessage
    {
        public FilePath ItemFilePath { get; private set; }

        /// <summary>
        /// Converts the path string through ToFilePath before the constructor that stores it.
        /// </summary>
        public LocateItemMessage(string itemFileFullPath)
            : this(itemFileFullPath.ToFilePath())
        {
        }

        public LocateItemMessage(FilePath itemFilePath)
        {
            ItemFilePath = itemFilePath;
        }
    }
}
