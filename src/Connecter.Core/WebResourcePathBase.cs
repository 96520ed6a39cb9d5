/*
 * Models slash-separated web resource paths as value objects that compare case-insensitively.
 * WebResourcePathBase stores the path without one leading slash, derives and caches its name and
 * lower-cased form, builds child paths of the same concrete type, and maps the path onto
 * file-system directories. WebDirectoryPath adds parent navigation: a path's parent is computed
 * once from the path and cached. Its ancestor chain, root and subdirectory checks are all built by
 * walking those cached parents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sybelio;

namespace Connecter
{
    public abstract class WebResourcePathBase<T> : ValueObject<T>, IWebResourcePath where T : WebResourcePathBase<T>
    {
        /// <summary>
        /// Filled on the first read of Name; while it is null or empty, it is recomputed on each
        /// read.
        /// </summary>
        private string mName;
        private string mFullPathLowerCase;

        public string Name
        {
            get
            {
                if (mName.IsNullOrEmpty())
                    mName = Path.GetFileName(FullPath);
                return mName;
            }
        }

        public string FullPath
        {
            get; private set;
        }

        public string FullPathLowerCase
        {
            get
            {
                if (mFullPathLowerCase.IsNullOrEmpty() && FullPath.IsNotNullOrEmpty())
                    mFullPathLowerCase = FullPath.ToLower();
                return mFullPathLowerCase;
            }
        }

        public string FullPathStartingWithSlashPrefix
        {
            get { return $"/{FullPath}"; }
        }

        public string FullPathEndingWithSlashPrefix
        {
            get { return $"{FullPath}/"; }
        }

        protected WebResourcePathBase()
        {
            FullPath = string.Empty;
        }

        public WebResourcePathBase(string fullPath)
        {
            // Only a single leading slash is removed: "/a/b" becomes "a/b", while "//a" becomes
            // "/a".
            FullPath = fullPath.StartsWith("/") ? fullPath.Substring(1) : fullPath;
        }

        /// <summary>
        /// Creates an instance of the runtime type through its public one-string constructor, so
        /// every subclass reached here needs one. For FullPath "a/b" and childName "c" the new path
        /// is "a/b/c"; for an empty path it is just "c".
        /// </summary>
        public T GetChildPath(string childName)
        {
            if (FullPath.IsNullOrEmpty())
                return (T)Activator.CreateInstance(GetType(), childName);

            return (T)Activator.CreateInstance(GetType(), $"{FullPath}/{childName}");
        }

        public IO.FilePath GetFilePath(IO.DirectoryPath parent)
        {
            return parent.GetFilePath(FullPath.ToFileSystemPath());
        }

        public IO.DirectoryPath GetDirectoryPath(IO.DirectoryPath parent)
        {
            return parent.GetChildDirectoryPath(FullPath.ToFileSystemPath());
        }

        /// <summary>
        /// Path.GetDirectoryName may return backslash separators, so they are turned back into
        /// slashes. "a/b/c" gives "a/b", and a single segment "a" gives an empty string.
        /// </summary>
        protected string GetParentPath()
        {
            if (FullPath.IsNotNullOrEmpty())
                return Path.GetDirectoryName(FullPath).Replace("\\", "/");
            return string.Empty;
        }

        public override string ToString()
        {
            return FullPath;
        }

        /// <summary>
        /// Equal only when both have the same runtime type and their paths match ignoring case, so
        /// "A/b" equals "a/B".
        /// </summary>
        protected override bool EqualsCore(T other)
        {
            if (other.GetType() == GetType())
                return string.Equals(FullPath, other.FullPath, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        public bool Equals(string fullPath)
        {
            return string.Equals(FullPath, fullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the lower-cased path so that paths differing only in case, which compare equal,
        /// get the same hash.
        /// </summary>
        protected override int GetHashCodeCore()
        {
            return (FullPathLowerCase ?? string.Empty).GetHashCode();
        }
    }

    public class WebDirectoryPath : WebResourcePathBase<WebDirectoryPath>
    {
        /// <summary>
        /// Filled lazily by Parent; it stays null for a top-level path, which has no parent.
        /// </summary>
        private WebDirectoryPath mParent;

        public static readonly WebDirectoryPath Empty = new WebDirectoryPath();

        public static WebDirectoryPath Create(string fullPath)
        {
            return new WebDirectoryPath(fullPath);
        }

        public bool IsRoot
        {
            get { return Parent.IsNullOrEmpty(); }
        }

        /// <summary>
        /// The trailing slash keeps prefix checks on whole segments: "a/bc/" does not start with
        /// "a/b/".
        /// </summary>
        public string FullPathEnc
        {
            get { return $"{FullPathLowerCase}/"; }
        }

        public WebDirectoryPath Root
        {
            get
            {
                if (FullPath.IsNullOrEmpty())
                    return Empty;

                // AncestorsAndSelf lists the outermost directory first, so for "a/b/c" this
                // returns "a".
                return AncestorsAndSelf().FirstOrDefault();
            }
        }

        public IO.DirectoryName DirectoryName
        {
            get { return Name.ToDirectoryName(); }
        }

        public WebDirectoryPath Parent
        {
            get
            {
                if (mParent.IsNullOrEmpty())
                {
                    var parent = GetParentPath();
                    if (parent.IsNotNullOrEmpty())
                        mParent = new WebDirectoryPath(parent);
                }
                return mParent;
            }
        }

        private WebDirectoryPath()
        {
        }

        public WebDirectoryPath(string fullPath)
            : base(fullPath)
        {
        }

        public WebFilePath GetFilePath(string fileName)
        {
            if (FullPath.IsNullOrEmpty())
                return new WebFilePath(fileName);
            return new WebFilePath($"{FullPath}/{fileName}");
        }

        public WebFilePath GetFilePath(IO.FileName fileName)
        {
            return GetFilePath(fileName.Value);
        }

        /// <summary>
        /// Walks Parent until it is null, then reverses the list, so "a/b/c" yields "a" then "a/b";
        /// a top-level path yields nothing.
        /// </summary>
        public IEnumerable<WebDirectoryPath> Ancestors()
        {
            var ancestors = new List<WebDirectoryPath>();
            var parent = Parent;
            while (parent != null)
            {
                ancestors.Add(parent);
                parent = parent.Parent;
            } 
            ancestors.Reverse();
            return ancestors;
        }

        public bool IsSubdirectoryOf(WebDirectoryPath directoryPath)
        {
            // For "a/b/c" against "a", this compares "a/b/c/" with "a/" and returns true; the
            // inequality keeps a path from counting as a subdirectory of itself.
            return FullPathEnc.StartsWith(directoryPath.FullPathEnc)
                && FullPathEnc != directoryPath.FullPathEnc;
        }

        public bool IsDirectSubdirectoryOf(WebDirectoryPath directoryPath)
        {
            // A top-level path has no parent, so this returns false for it whatever is passed.
            var parent = Parent;
            if (parent != null && parent == directoryPath)
                return true;
            return false;
        }

        public IEnumerable<WebDirectoryPath> AncestorsAndSelf()
        {
            foreach (var x in Ancestors())
                yield return x;

            yield return this;
        }

        public WebResourcePath ToWebResourcePath()
        {
            // An empty path maps to the shared WebResourcePath.Empty instead of a new instance.
            if (FullPath.IsNotNullOrEmpty())
                return new WebResourcePath(FullPath);
            return WebResourcePath.Empty;
        }
    }
}
