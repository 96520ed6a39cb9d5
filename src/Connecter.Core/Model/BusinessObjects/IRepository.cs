/*
 * Declares a folder node in a repository tree: name and path, state flags, colour, display options
 * for files in subfolders, timestamps and external properties. Children can be reached as a
 * sequence, by index through GetChild alongside ChildrenCount, and through add and remove events
 * that each report a batch of children.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Connecter.IO;
using System;
using sybelio;

namespace Connecter.Model.BusinessObjects
{
    public interface IRepository : INotifyPropertyChanging, INotifyPropertyChanged, IEquatable<IRepository>
    {
        bool HasParent { get; }
        int ChildrenCount { get; }

        DirectoryName Name { get; }
        DirectoryPath DirectoryPath { get; }
        bool IsUserRoot { get; }
        bool IsCloudFolder { get; }
        bool IsMissingInFS { get; }
        bool IsNetworkPath { get; }
        bool IsHidden { get; }
        bool IsStarred { get; }
        ShowFilesInSubfoldersData ShowFilesInSubfolders { get; }
        RepositoryColor Color { get; }

        IRepository Parent { get; }
        IEnumerable<IRepository> Children { get; }

        DateTime DateCreated { get; }
        DateTime DateModified { get; }

        ExternalPropertiesCollection ExternalProperties { get; }

        event SingleValueArgsEventHandler<IEnumerable<IRepository>> ChildrenAdded;
        event SingleValueArgsEventHandler<IEnumerable<IRepository>> ChildenRemoved;

        IRepository GetChild(int index);
    }
}
