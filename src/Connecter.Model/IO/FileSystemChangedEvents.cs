namespace Connecter.IO
{
    /// <summary>
    /// Raised when a file appears on disk; the raw path is wrapped as a FilePath.
    /// </summary>
    public sealed class FileCreatedInFS : IDomainEvent
    {
        public FilePath FilePath { get; private set; }

        public FileCreatedInFS(string fileFullPath)
        {
            FilePath = FilePath.Create(fileFullPath);
        }

        public FileCreatedInFS(FilePath filePath)
        {
            FilePath = filePath;
        }
    }

    public sealed class FileDeletedFromFS : IDomainEvent
    {
        public FilePath FilePath { get; private set; }

        public FileDeletedFromFS(string fileFullPath)
        {
            FilePath = FilePath.Create(fileFullPath);
        }
    }

    public sealed class FileLastWriteTimeChangedInFS : IDomainEvent
    {
        public FilePath FilePath { get; private set; }

        public FileLastWriteTimeChangedInFS(string fileFullPath)
        {
            FilePath = FilePath.Create(fileFullPath);
        }
    }

    /// <summary>
    /// The new name is a file name only; the new path lies in the same directory as the old one.
    /// </summary>
    public sealed class FileRenamedInFS : IDomainEvent
    {
        public FilePath FilePath { get; private set; }
        public FileName NewName { get; private set; }
        public FilePath NewFilePath { get; private set; }

        public FileRenamedInFS(string fileFullPath, string newName)
        {
            FilePath = FilePath.Create(fileFullPath);
            NewName = newName.ToFileName();
            NewFilePath = FilePath.DirectoryPath.GetFilePath(NewName);
        }
    }

    public sealed class DirectoryCreatedInFS : IDomainEvent
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public DirectoryCreatedInFS(string directoryFullPath)
        {
            DirectoryPath = DirectoryPath.Create(directoryFullPath);
        }
    }

    public sealed class DirectoryDeletedInFS : IDomainEvent
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public DirectoryDeletedInFS(string directoryFullPath)
        {
            DirectoryPath = DirectoryPath.Create(directoryFullPath);
        }
    }

    public sealed class DirectoryLastWriteTimeChangedInFS : IDomainEvent
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public DirectoryLastWriteTimeChangedInFS(string directoryFullPath)
        {
            DirectoryPath = DirectoryPath.Create(directoryFullPath);
        }
    }

    /// <summary>
    /// Only the new name is kept; the handlers form the new path from it.
    /// </summary>
    public sealed class DirectoryRenamedInFS : IDomainEvent
    {
        public DirectoryPath DirectoryPath { get; private set; }
        public string NewName { get; private set; }

        public DirectoryRenamedInFS(string directoryFullPath, string newName)
        {
            DirectoryPath = DirectoryPath.Create(directoryFullPath);
            NewName = newName;
        }
    }

    /// <summary>
    /// Carries both the old and the new full path of a directory moved on disk.
    /// </summary>
    public sealed class DirectoryFullPathChangedInFS : IDomainEvent
    {
        public DirectoryPath DirectoryPath { get; private set; }
        public DirectoryPath NewDirectoryPath { get; private set; }

        public DirectoryFullPathChangedInFS(string directoryFullPath, string newDirectoryFullPath)
        {
            DirectoryPath = DirectoryPath.Create(directoryFullPath);
            NewDirectoryPath = DirectoryPath.Create(newDirectoryFullPath);
        }
    }
}
