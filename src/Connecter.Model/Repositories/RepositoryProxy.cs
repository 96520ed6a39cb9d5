/*
 * Wraps a Repository so that a tree of repositories can be scanned and edited without changing the
 * wrapped objects until an update is requested. Each proxy keeps its own missing-in-filesystem
 * flag and a list of children added through AddChild. Children already on the repository are
 * wrapped lazily, on first access. PerformFSPropertiesChecks and AddChild change only proxy state.
 * The Update methods then copy that state onto the Repository: the flag through
 * UpdateRepositoryProperties and the new children through UpdateRepositoryChildren.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// The repository proxy class tracks changes to a repository tree without
    /// heavily changing the actual object instances we are currently using in the application.
    /// This is needed for not having to reconnect all live objects to the branch of repositories
    /// we are using actively.
    /// </summary>
    internal class RepositoryProxy
    {
        #region Properties

        public Repository Repository { get; private set; }

        public DirectoryPath DirectoryPath
        {
            get { return Repository.DirectoryPath; }
        }

        public bool IsMarked { get; set; }

        public bool IsMissingInFS { get; set; }

        #endregion

        #region Children

        /// <summary>
        /// Built on first access from the repository's current children, each wrapped in a new
        /// proxy that shares this file system, followed by any proxies already in mNewChildren;
        /// once built, it does not pick up later changes to the repository's own children.
        /// </summary>
        private List<RepositoryProxy> AllChildrenInternal
        {
            get
            {
                if (mAllChildren == null)
                {
                    mAllChildren = Repository
                        .GetChildren()
                        .Select(r => new RepositoryProxy(mFileSystem, r))
                        .ToList();

                    mAllChildren.AddRange(mNewChildren);
                }

                return mAllChildren;
            }
        }

        public IEnumerable<RepositoryProxy> AllChildren
        {
            get { return AllChildrenInternal; }
        }

        public IEnumerable<RepositoryProxy> NewChildren
        {
            get { return mNewChildren; }
        }
    
        #endregion

        #region Fields

        private readonly IFileSystem mFileSystem;
        private List<RepositoryProxy> mAllChildren;
        private readonly List<RepositoryProxy> mNewChildren;
    
        #endregion

        #region Constructor

        /// <summary>
        /// Casts to the concrete Repository, so an IRepository of any other type throws
        /// InvalidCastException.
        /// </summary>
        public RepositoryProxy(IFileSystem fileSystem, IRepository repository) 
            : this(fileSystem, (Repository)repository)
        {
        }
       
        public RepositoryProxy(IFileSystem fileSystem, Repository repository)
        {
            mFileSystem = fileSystem;
            Repository = repository;

            mNewChildren = new List<RepositoryProxy>();
            IsMissingInFS = repository.IsMissingInFS;
        }

        #endregion

        #region Tree Structure

        /// <summary>
        /// True when repoPath lies below this proxy and one of its children has that path or
        /// contains it; e.g. proxy /a with child /a/b gives true for /a/b/c and false for /a/d.
        /// </summary>
        public bool IsChildForRepositoryPathAlreadyLoaded(DirectoryPath repoPath)
        {
            return repoPath.IsSubdirectoryOf(DirectoryPath) &&
                HasChildWithPathEqualToOrSubdirectoryOf(repoPath);
        }

        public bool HasChildWithPathEqualToOrSubdirectoryOf(DirectoryPath repoPath)
        {
            return AllChildren.Any(c => repoPath.IsEqualToOrSubdirectoryOf(c.DirectoryPath));
        }

        #endregion

        #region Update

        /// <summary>
        /// Only the proxy flag changes; the repository sees it after UpdateRepositoryProperties.
        /// </summary>
        public void PerformFSPropertiesChecks()
        {
            IsMissingInFS = !mFileSystem.DirectoryExists(Repository.DirectoryPath);
        }

        public void UpdateRepository()
        {
            UpdateRepositoryChildren();
            UpdateRepositoryProperties();
        }

        /// <summary>
        /// Updates this proxy, then copies the properties of every direct child, then hands each
        /// direct child's new children to its repository; proxies of grandchildren are not visited.
        /// </summary>
        public void UpdateRepositoryBranch()
        {
            UpdateRepository();
            
            foreach (var child in AllChildren)
            {
                child.UpdateRepositoryProperties();
            }

            foreach (var child in AllChildren)
            {
                child.UpdateRepositoryChildren();
            }
        }

        public void UpdateRepositoryChildren()
        {
            // mNewChildren is not cleared here, so each call passes every child added through
            // AddChild since this proxy was created.
            if (mNewChildren.Count > 0)
            {
                // The flag is added only once; its value is null, so only its presence matters.
                if (!Repository.ExternalProperties.Contains("AreChildrenLoadedExternalProperty"))
                {
                    Repository.ExternalProperties.Add(
                        "AreChildrenLoadedExternalProperty",
                        value: null);
                }

                Repository.AddChildren(mNewChildren.Select(p => p.Repository));
            }
        }

        public void UpdateRepositoryProperties()
        {
            Repository.IsMissingInFS = IsMissingInFS;
        }

        #endregion

        #region Children

        /// <summary>
        /// Returns the existing proxy when a loaded or new child already has the same path, so a
        /// path is added only once; reading AllChildren first forces the lazy load before the new
        /// proxy is recorded in both lists.
        /// </summary>
        public RepositoryProxy AddChild(Repository repo)
        {
            var ret = AllChildren.FirstOrDefault(c => c.Repository.DirectoryPath == repo.DirectoryPath);
            if (ret != null)
            {
                return ret;
            }

            ret = new RepositoryProxy(mFileSystem, repo);
            AllChildrenInternal.Add(ret);
            mNewChildren.Add(ret);

            return ret;
        }

        public bool ContainsChild(DirectoryPath path)
        {
            return AllChildren.Any(p => p.Repository.DirectoryPath.Equals(path));
        }
        #endregion

        #region ToString

        public override string ToString()
        {
            return DirectoryPath.ToString();
        }

        #endregion
    }
}
