/*
 * A path message naming one repository directory. It follows a rename of that directory or of one
 * it lies beneath, and it compares equal to another such message with the same path.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Connecter.Components.InterUserMessaging
{
    public class SelectRepositoryMessage : IConnecterPathMessage, IInterUserAppMessage, IEquatable<IInterUserAppMessage>
    {
        public static SelectRepositoryMessage Create(IRepository repository)
        {
            // Stores only the repository's directory path, not the repository object.
            return new SelectRepositoryMessage(repository.DirectoryPath);
        }

        public ConnecterPathMessageType Type => ConnecterPathMessageType.SelectRepository;
        public DirectoryPath RepositoryFullPath { get; set; }

        public SelectRepositoryMessage() {}

        public SelectRepositoryMessage(DirectoryPath repositoryFullPath)
        {
            RepositoryFullPath = repositoryFullPath;
        }

        public bool UpdateFilePath(FilePath oldFilePath, FilePath newFilePath)
        {
            // It holds no file paths, so file renames never change it.
            return false;
        }

        public bool UpdateDirectoryPath(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            // An exact match takes the new path as is. Otherwise, when IsSubdirectoryOf places the
            // repository under the old directory, ReplaceDirectory swaps that part.
            if (RepositoryFullPath == oldDirectoryPath)
            {
                RepositoryFullPath = newDirectoryPath;
                return true;
            }
            else if (RepositoryFullPath.IsSubdirectoryOf(oldDirectoryPath))
            {
                RepositoryFullPath = RepositoryFullPath.ReplaceDirectory(oldDirectoryPath, newDirectoryPath);
                return true;
            }
            else
            {
                return false;
            }
        }

        #region IEquatable<IInterUserAppMessage> Members

        public bool Equals(IInterUserAppMessage other)
        {
            // Any other message class is unequal.
            return other is SelectRepositoryMessage selectRepositoryMessage && RepositoryFullPath == selectRepositoryMessage.RepositoryFullPath;
        }

        #endregion
    }
}
