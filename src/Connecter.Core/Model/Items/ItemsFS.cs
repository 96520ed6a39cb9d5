/*
 * Domain events raised when item files change on disk: deletion, a last-write-time change and a
 * rename. Each one converts the raw full path strings into FilePath values when it is constructed.
 */
using System.Collections.Concurrent;
using Connecter.IO;

namespace Connecter.Model.Items
{
    public sealed class ItemDeletedInFS : IDomainEvent
    {
        public FilePath ItemPath { get; private set; }

        public ItemDeletedInFS(string itemFullPath)
        {
            ItemPath = FilePath.Create(itemFullPath);
        }
    }

    public sealed class ItemLastWriteTimeChangedInFS : IDomainEvent
    {
        public FilePath ItemPath { get; private set; }

        public ItemLastWriteTimeChangedInFS(string itemFullPath)
        {
            ItemPath = FilePath.Create(itemFullPath);
        }
    }

    public sealed class ItemRenamedInFS : IDomainEvent
    {
        public FilePath ItemPath { get; private set; }
        public FileName NewName { get; private set; }
        public FilePath NewItemPath { get; private set; }

        /// <summary>
        /// The new path joins the old path's directory with the new name, so it always lies in the
        /// old file's folder; for example, renaming C:\x\a.txt to b.txt gives C:\x\b.txt.
        /// </summary>
        public ItemRenamedInFS(string itemFullPath, string newName)
        {
            ItemPath = FilePath.Create(itemFullPath);
            NewName = StringUtil.ToFileName(newName);
            NewItemPath = ItemPath.DirectoryPath.GetFilePath(NewName);
        }
    }
}
