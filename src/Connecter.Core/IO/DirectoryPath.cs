using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using sybelio.IO;

namespace Connecter.IO
{
    public class DirectoryPath : IEquatable<DirectoryPath>
    {
        /// <summary>
        /// Shared empty instance with the encoding and network flag pre-set, so neither the encoder
        /// nor the network check runs for an empty path.
        /// </summary>
        public static readonly DirectoryPath Empty = new DirectoryPath()
                                              {
                                                  mFullPathEnc = string.Empty,
                                                  mIsNetworkPath = false
                                              };

        private bool? mIsRoot;
        private string mFullPathEnc;
        private DirectoryName mName;
        private bool? mIsNetworkPath;

        /// <summary>
        /// Null, empty or a file with no directory part gives Empty and true; false only for a
        /// one-character directory or one with no separator, such as "C:" from "C:\File.wav".
        /// </summary>
        public static bool TryCreateFromFilePath(string fileFullPath, out DirectoryPath directoryPath)
        {
            if (fileFullPath.IsNullOrEmpty())
            {
                directoryPath = Empty;
                return true;
            }

            var directoryFullPath = Path.GetDirectoryName(fileFullPath);
            if (directoryFullPath.IsNullOrEmpty())
            {
                directoryPath = Empty;
                return true;
            }

            if (directoryFullPath.Length == 1 ||
                !directoryFullPath.Contains(Path.DirectorySeparatorChar))
            {
                directoryPath = null;
                return false;
            }

            directoryPath = new DirectoryPath(directoryFullPath);
            return true;
        }

        /// <summary>
        /// Any exception from FromFilePath or from onSuccess goes to onError, and is swallowed when
        /// onError is null.
        /// </summary>
        public static void TryCreateFromFilePath(string fileFullPath, Action<DirectoryPath> onSuccess, Action<Exception> onError = null)
        {
            try
            {
                var path = FromFilePath(fileFullPath);
                onSuccess(path);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Creates a DirectoryPath from a file path,
        /// this must be a valid file path.
        /// For example, FromFilePath("C:\File.wav") will produce C:,
        /// this is not a valid directory path, so you would need to walk it up C:\
        /// </summary>
        public static DirectoryPath FromFilePath(string fileFullPath)
        {
            DirectoryPath directoryPath = null;
            if (!TryCreateFromFilePath(fileFullPath, out directoryPath))
            {
                throw new ArgumentException("Cannot create directory path. File path is invalid");
            }

            return directoryPath;
        }

        public static DirectoryPath Create(string fullPath)
        {
            if (fullPath.IsNullOrEmpty())
            {
                return Empty;
            }

            return new DirectoryPath(fullPath);
        }

        public static DirectoryPath Create(string fullPath, string fullPathEnc)
        {
            return new DirectoryPath(fullPath, fullPathEnc);
        }

        public static DirectoryPath Create(string fullPath, string fullPathEnc, bool isNetworkPath)
        {
            return new DirectoryPath(fullPath, fullPathEnc, isNetworkPath);
        }

        private DirectoryPath()
        {
            FullPath = string.Empty;
        }

        /// <summary>
        /// An already encoded directory path is kept as the encoded value and decoded for FullPath,
        /// so encoded and plain input give the same object state.
        /// </summary>
        private DirectoryPath(string fullPath)
        {
            if (FileSystemPathEncoder.IsDirectoryPathEnc(fullPath))
            {
                mFullPathEnc = fullPath.Trim();
                FullPath = FileSystemPathEncoder.DecodeDirectoryPath(fullPath);
            }
            else
            {
                this.FullPath = fullPath.Trim();
            }
        }

        private DirectoryPath(string fullPath, string fullPathEnc)
        {
            this.FullPath = fullPath.Trim();
            this.mFullPathEnc = fullPathEnc.Trim();
        }

        private DirectoryPath(string fullPath, string fullPathEnc, bool isNetworkPath)
        {
            this.FullPath = fullPath.Trim();
            this.mFullPathEnc = fullPathEnc.Trim();
            this.mIsNetworkPath = isNetworkPath;
        }

        /// <summary>
        /// Carries a known network flag so children skip the network lookup.
        /// </summary>
        private DirectoryPath(string fullPath, bool isNetworkPath)
        {
            this.FullPath = fullPath.Trim();
            this.mIsNetworkPath = isNetworkPath;
        }

        public static DirectoryPath LocalApplicationData()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).ToDirectoryPath();
        }

        public string FullPath { get; private set; }

        /// <summary>
        /// Returns the parent of this directory path, null if does not exist
        /// </summary>
        public DirectoryPath Parent
        {
            // A new instance on every call; null for a root such as "C:\" since
            // Path.GetDirectoryName returns null there.
            get
            {
                string directoryFullPath = Path.GetDirectoryName(FullPath);
                if (directoryFullPath.IsNotNullOrEmpty())
                {
                    return new DirectoryPath(directoryFullPath);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns true if this directory path is a root
        /// </summary>
        public bool IsRoot
        {
            get
            {
                if (!mIsRoot.HasValue)
                {
                    if (FullPath.IsNullOrEmpty())
                    {
                        mIsRoot = false;
                    }
                    else
                    {
                        // A path is a root when it has no parent; an empty path is never a root.
                        mIsRoot = Parent.IsNullOrEmpty();
                    }
                }
                return mIsRoot.Value;
            }
        }

        /// <summary>
        /// Returns true if this directory is not a root
        /// </summary>
        public bool IsNotRoot => !IsRoot;

        /// <summary>
        /// Returns the root path, this will return this DirectoryPath full path if this is a root
        /// </summary>
        public string RootPath
        {
            get
            {
                if (FullPath.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                if (IsRoot)
                {
                    return FullPath;
                }

                return Path.GetPathRoot(FullPath);
            }
        }

        /// <summary>
        /// Returns the root of this DirectoryPath,
        /// if this is the same path as root this will return this instance
        /// </summary>
        public DirectoryPath Root
        {
            get
            {
                if (FullPath.IsNullOrEmpty())
                {
                    return Empty;
                }
 
                return Create(RootPath);
            }
        }

        public string FullPathEnc
        {
            get
            {
                if (mFullPathEnc == null)
                {
                    mFullPathEnc = FileSystemPathEncoder.EncodeDirectoryPath(FullPath);
                }
                return mFullPathEnc;
            }
        }

        public DirectoryName Name
        {
            get
            {
                if (mName == null)
                {
                    mName = DirectoryName.FromPath(FullPath);
                }
                return mName;
            }
        }

        public bool IsNetworkPath
        {
            get
            {
                if (!mIsNetworkPath.HasValue)
                {
                    // Computed once and cached; children made through GetChildDirectoryPath
                    // inherit the cached value.
                    mIsNetworkPath = FileSystemNetworkPathService.IsNetworkPath(FullPath);
                }

                return mIsNetworkPath.Value;
            }
        }

        /// <summary>
        /// Returns the platform specific char used for path separation
        /// </summary>
        public char DirectorySeparator => Path.DirectorySeparatorChar;

        /// <summary>
        /// Returns the length of the directoryFullPath
        /// </summary>
        public int Length => FullPath.Length;

        #region Comparison/Null Checking

        public bool HasName(string directoryName)
        {
            return Name.Equals(directoryName);
        }

        public bool HasName(DirectoryName directoryName)
        {
            return Name == directoryName;
        }

        public bool HasSameNameAs(DirectoryPath directoryPath)
        {
            return Name == directoryPath.Name;
        }

        /// <summary>
        /// Returns true if the directory with directoryPath has the same parent as this directory path
        /// </summary>
        public bool HasSameParentAs(DirectoryPath directoryPath)
        {
            if (IsRoot || directoryPath.IsRoot)
            {
                return false;
            }

            return Parent == directoryPath.Parent;
        }

        public bool HasCommonParentWith(DirectoryPath directoryPath)
        {
            return GetCommonParentDirectoryWith(directoryPath).IsNotNullOrEmpty();
        }

        public bool IsOnlyCaseDifferent(DirectoryPath newPath)
        {
            // ReSharper disable once EqualExpressionComparison
            var result = this == newPath;
            return result && !string.Equals(FullPath, newPath.FullPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a subdirectory of the directory at the given path
        /// </summary>
        public bool IsSubdirectoryOf(string fullPath)
        {
            return PathUtil.IsSubdirectoryOf(FullPath, fullPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a subdirectory of the directory at the given path
        /// </summary>
        public bool IsSubdirectoryOf(DirectoryPath path)
        {
            return PathUtil.IsSubdirectoryOf(FullPath, path.FullPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a direct subdirectory of the directory at the given path
        /// For example - consider path C:\dev\code, for this DirectoryPath, parent directories will include \dev and C:\
        /// so IsDirectSubdirectoryOf(C:\ = true while IsDirectSubdirectoryOf(\dev) be false
        /// </summary>
        public bool IsDirectSubdirectoryOf(string fullPath)
        {
            return PathUtil.IsDirectSubdirectoryOf(FullPath, fullPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a direct subdirectory of the directory at the given path
        /// For example - consider path C:\dev\code, for this DirectoryPath, parent directories will include \dev and C:\
        /// so IsDirectSubdirectoryOf(C:\ = true while IsDirectSubdirectoryOf(\dev) be false
        /// </summary>
        public bool IsDirectSubdirectoryOf(DirectoryPath path)
        {
            return PathUtil.IsDirectSubdirectoryOf(FullPath, path.FullPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath is equal to or a subdirectory of the directory at the given path
        /// </summary>
        public bool IsEqualToOrSubdirectoryOf(DirectoryPath path)
        {
            if (path == null)
            {
                return false;
            }

            // Plain prefix test on encoded strings, as in IsEqualToOrParentOf, so "C:\Dev2" may
            // count as under "C:\Dev" unless the encoding ends directories with a separator.
            return FullPathEnc.StartsWith(path.FullPathEnc);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a parent of the given directory path (not equal)
        /// </summary>
        public bool IsParentOf(DirectoryPath path)
        {
            // Strict parent test: equal paths give false, deeper paths sharing the encoded prefix
            // give true.
            return path.FullPathEnc != FullPathEnc && path.FullPathEnc.StartsWith(FullPathEnc);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that contains the given FilePath, directly or in a subdirectory
        /// </summary>
        public bool IsParentOf(FilePath filePath)
        {
            // A file directly in this directory also counts, since the equal case is included.
            return IsEqualToOrParentOf(filePath.DirectoryPath);
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a parent of the given directory path (or equal)
        /// </summary>
        public bool IsEqualToOrParentOf(string directoryFullPath)
        {
            return IsEqualToOrParentOf(Create(directoryFullPath));
        }

        /// <summary>
        /// Returns true if this DirectoryPath indicates a directory that is a parent of the given directory path (or equal)
        /// </summary>
        public bool IsEqualToOrParentOf(DirectoryPath path)
        {
            if (path == null)
            {
                return false;
            }

            return path.FullPathEnc.StartsWith(FullPathEnc);
        }

        #endregion

        #region Sub Directory Handling

        public string GetDirectChildPathOf(string fullPath)
        {
            return PathUtil.GetDirectChildPathOf(FullPath, fullPath);
        }

        public DirectoryPath GetDirectChildPathOf(DirectoryPath path)
        {
            return PathUtil.GetDirectChildPathOf(FullPath, path.FullPath).ToDirectoryPath();
        }

        /// <summary>
        /// Walks both ancestor chains from the root and keeps the last position where they agree;
        /// gives null when even the roots differ.
        /// </summary>
        public DirectoryPath GetCommonParentDirectoryWith(DirectoryPath otherFilePath)
        {
            var ourAncestors = AncestorsAndSelf().ToList();
            var otherAncestors = otherFilePath.AncestorsAndSelf().ToList();

            DirectoryPath foundParent = null;
            for (int i = 0; i < ourAncestors.Count; i++)
            {
                var ourAncestor = ourAncestors[i];
                if (i >= otherAncestors.Count)
                {
                    break;
                }

                var otherAncestor = otherAncestors[i];
                // Does not stop at the first mismatch, so a later equal pair would still replace
                // the result.
                if (ourAncestor == otherAncestor)
                {
                    foundParent = ourAncestor;
                }
            }

            return foundParent;
        }

        /// <summary>
        /// Returns the sub path to the child of this directory path,
        /// subpath is anything not contained in this directory name,
        /// this will return string.Empty if there is no sub path,
        /// 
        /// For example - if this directory is C:\Dev\Code and childPath is C:\Dev\Code\Home
        /// This will return Home
        /// </summary>
        public string GetChildSubPath(DirectoryPath childPath)
        {
            // Assumes childPath lies under this path; the separator is skipped, so "C:\Dev" and
            // "C:\Dev\Code" give "Code", and a root ending in a separator, "C:\", gives "Dev" for "C:\Dev".
            if (childPath.FullPath.Length <= FullPath.Length)
            {
                return string.Empty;
            }

            var start = FullPath.EndsWith(DirectorySeparator.ToString()) ? FullPath.Length : FullPath.Length + 1;
            return childPath.FullPath.Substring(start);
        }

        /// <summary>
        /// Returns the directory names in the subpath to the child of this directory path,
        /// subpath is anything not contained in this directory name,
        /// this will return an empty list if there is no sub path,
        /// 
        /// For example - if this directory is C:\Dev\Code and childPath is C:\Dev\Code\Home
        /// This will return {"Home"}
        /// </summary>
        public IReadOnlyList<string> GetDirectoryNamesInChildSubPath(DirectoryPath childPath)
        {
            var subPathToChild = GetChildSubPath(childPath);
            if (subPathToChild.IsNullOrEmpty())
            {
                return ImmutableArray<string>.Empty;
            }

            return subPathToChild.ToStringArray(DirectorySeparator);
        }

        /// <summary>
        /// Returns the directory names in the subpath to the child of this directory path,
        /// this will return an empty array if childpath is not in this subpath
        /// 
        /// For example - if this directory is C:\Dev\Code and childPath is C:\Dev\Code\Home
        /// This will return {"Code","Home"}
        /// </summary>
        public IReadOnlyList<string> GetDirectoryNamesInSubPathToChildIncludingThisDirectoryName(DirectoryPath childPath)
        {
            var subPathToChild = GetSubPathToChildIncludingThisDirectoryName(childPath);
            if (subPathToChild.IsNullOrEmpty())
            {
                return ImmutableArray<string>.Empty;
            }

            return subPathToChild.ToStringArray(DirectorySeparator);
        }

        /// <summary>
        /// Gets the sub path to child including this directory name,
        /// subpath is anything not contained in this directory name,
        /// this will return an empty string if this is not a child of childPath
        /// For example - if this directory is C:\Dev\Code and childPath is C:\Dev\Code\Home
        /// This will return Code\Home
        /// </summary>
        public string GetSubPathToChildIncludingThisDirectoryName(DirectoryPath childPath)
        {
            // Same length is treated as the same directory and returns just this name, without
            // comparing contents.
            if (childPath.FullPath.Length < FullPath.Length)
            {
                return string.Empty;
            }

            if (childPath.FullPath.Length == FullPath.Length)
            {
                return Name.Value;
            }

            var parent = Parent;
            // With no parent (a root), the whole parent path of the child is returned.
            if (parent.IsNullOrEmpty())
            {
                return childPath.Parent.FullPath;
            }

            // Cuts at the parent of both, so the result begins with this name: "C:\Dev\Code" and
            // child "C:\Dev\Code\Home\Sub" give "Code\Home".
            return parent.GetChildSubPath(childPath.Parent);
        }

        /// <summary>
        /// Returns the sub path from this directory path to child path,
        /// subpath is anything not contained in this directory name,
        /// this will return file name if it has no subpath.
        /// This allows clients to blindly call this function
        /// expecting the result to either be PathFile or file name. 
        /// </summary>
        /// <remarks>You must handle the case when the return value is file name</remarks>
        public string GetFileSubPath(FilePath filePath)
        {
            // A file directly in this directory, or shallower, returns only its file name, so
            // callers must handle that case.
            if (filePath.DirectoryPath.FullPath.Length <= FullPath.Length)
            {
                return filePath.FileName.Value;
            }

            return filePath.FullPath.Substring(FullPath.Length + 1);
        }

        #endregion

        #region Creation/Modification

        public DirectoryPath ChangeName(string newName)
        {
            // A root has no parent, so the new name is used as the whole path.
            if (!IsRoot)
            {
                return Parent.GetChildDirectoryPath(newName);
            }

            return Create(newName);
        }

        public DirectoryPath ChangeName(DirectoryName newName)
        {
            if (!IsRoot)
            {
                return Parent.GetChildDirectoryPath(newName);
            }

            return Create(newName.Value);
        }

        public DirectoryPath AppendToName(string value)
        {
            return ChangeName(Name.AppendToName(value));
        }

        /// <summary>
        /// Moves the directory path to the new parent given
        /// If this is root, this returns newParent
        /// </summary>
        public DirectoryPath ChangeParent(DirectoryPath newParent)
        {
            // A root is replaced by newParent itself rather than nested under it.
            if (Parent != null)
            {
                return newParent.GetChildDirectoryPath(Name);
            }

            return newParent;
        }

        public DirectoryPath GetDirectChildDirectoryPathOf(DirectoryPath path)
        {
            return new DirectoryPath(PathUtil.GetDirectChildPathOf(FullPath, path.FullPath));
        }

        public DirectoryPath GetChildDirectoryPath(string childDirectorySubPath)
        {
            var childDirectoryPath = Path.Combine(FullPath, childDirectorySubPath);
            // A known network flag is passed on so the child skips the network lookup; unknown
            // stays unknown.
            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirectoryPath);
            }

            return new DirectoryPath(childDirectoryPath, mIsNetworkPath.Value);
        }

        public DirectoryPath GetChildDirectoryPath(params string[] paths)
        {
            // With no parts the same instance is returned, not a copy.
            if (paths.IsEmpty())
            {
                return this;
            }

            var childDirectoryPath = Path.Combine(new[] {FullPath}.Concat(paths).ToArray());
            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirectoryPath);
            }

            return new DirectoryPath(childDirectoryPath, mIsNetworkPath.Value);
        }

        public DirectoryPath GetChildDirectoryPath(DirectoryName dirName)
        {
            var childDirectoryPath = Path.Combine(FullPath, dirName.Value);
            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirectoryPath);
            }

            return new DirectoryPath(childDirectoryPath, mIsNetworkPath.Value);
        }

        /// <summary>
        /// Checked in order: equal, then child, then sibling, then ancestor. Siblings are never
        /// roots since HasSameParentAs rejects roots.
        /// </summary>
        public RelativeDirectoryPosition GetRelativePositionOf(DirectoryPath directoryPath)
        {
            if (this == directoryPath)
            {
                return RelativeDirectoryPosition.SameDirectory;
            }

            if (IsParentOf(directoryPath))
            {
                return RelativeDirectoryPosition.Subdirectory;
            }

            if (HasSameParentAs(directoryPath))
            {
                return RelativeDirectoryPosition.SameLevel;
            }

            if (directoryPath.IsParentOf(this))
            {
                return RelativeDirectoryPosition.ParentDirectory;
            }

            return RelativeDirectoryPosition.DifferentHierarchy;
        }

        public FilePath GetFilePath(string fileName)
        {
            return FilePath.Create(Path.Combine(FullPath, fileName));
        }

        public FilePath GetFilePath(string fileName, FileExtension extensions)
        {
            // Relies on FileExtension.ToString giving the extension text that is concatenated.
            return GetFilePath($"{fileName}{extensions}");
        }

        /// <summary>
        /// Returns a file path from this path by adding the given sub directory and file name to it.
        /// For example if this directory path is c:\\Dev and the paths
        /// passed were ("Code",@"moo\moo\meow.txt"), then the returned file path would be
        /// c:\\Dev\\Code\\moo\moo\meow.txt
        /// </summary>
        public FilePath GetFilePath(params string[] paths)
        {
            return FilePath.Create(Path.Combine(new[] {FullPath}.Concat(paths).ToArray()));
        }

        public FilePath GetFilePath(FileName fileName)
        {
            return FilePath.Create(Path.Combine(FullPath, fileName.Value));
        }

        /// <summary>
        /// Returns the sub directory names in the path,
        /// Ex: for \test\moo\cow it will return test, moo, cow, returning the root first
        /// </summary>
        public List<string> GetDirectoryNamesInPath()
        {
            // The root comes first, in the form Path.GetPathRoot gives, such as "C:\" or "\" for
            // "\test\moo\cow".
            var directoryNames = new List<string>();
            var rootPath = RootPath;
            directoryNames.Add(rootPath);

            if (FullPath.Length > rootPath.Length)
            {
                // The rest after the root is split on the separator, so "C:\a\b" gives "C:\", "a",
                // "b".
                var subPath = FullPath.Substring(rootPath.Length);
                directoryNames.AddRange(subPath.ToStringArray(Path.DirectorySeparatorChar));
            }

            return directoryNames;
        }

        /// <summary>
        /// Returns the sub directory names in the path,
        /// Ex: for \test\moo\cow it will return test, moo, cow, returning the root first
        /// </summary>
        public List<DirectoryName> GetAllDirectoryNamesInPath()
        {
            var directoryNames = new List<DirectoryName>();
            var rootPath = RootPath;
            directoryNames.Add(rootPath.ToDirectoryName());

            if (FullPath.Length > rootPath.Length)
            {
                var subPath = FullPath.Substring(rootPath.Length);
                directoryNames.AddRange(subPath.ToStringArray(Path.DirectorySeparatorChar).Select(p => p.ToDirectoryName()));
            }

            return directoryNames;
        }

        public DirectoryPath ReplaceDirectory(DirectoryPath directoryPath, DirectoryPath with)
        {
            // Unlike the FilePath version there is no containment check; the raw length of
            // directoryPath is cut whatever this path holds.
            return new DirectoryPath(Path.Combine(with.FullPath,
                                                  FullPath.Substring(directoryPath.FullPath.Length)
                                                      .Trim(new[] { Path.DirectorySeparatorChar })));
        }

        #endregion

        /// <summary>
        /// Returns the ancestors of this directory
        /// </summary>
        public IEnumerable<DirectoryPath> Ancestors()
        {
            // Collected from nearest parent upwards, then reversed so the root comes first and
            // GetCommonParentDirectoryWith can compare by index.
            var ancestors = new List<DirectoryPath>();
            var candidate = Parent;
            while (candidate != null)
            {
                ancestors.Add(candidate);
                candidate = candidate.Parent;
            }
            ancestors.Reverse();
            return ancestors;
        }

        /// <summary>
        /// Returns the ancestors of this directory
        /// </summary>
        public IEnumerable<DirectoryPath> AncestorsAndSelf()
        {
            // Yields ancestors root first and then this path last.
            foreach (var ancestor in Ancestors())
            {
                yield return ancestor;
            }

            yield return this;
        }

        #region IEquatable<BasicDirectoryPath>

        /// <summary>
        /// Equal when the encoded paths match, the same rule that backs GetHashCode.
        /// </summary>
        public bool Equals(DirectoryPath path)
        {
            return path != null && FullPathEnc.Equals(path.FullPathEnc);
        }

        public bool Equals(string path)
        {
            return !string.IsNullOrEmpty(path) && DirectoryUtils.EqualPaths(FullPath, path, false);
        }

        public override bool Equals(object obj)
        {
            var str = obj as string;
            if (str != null)
            {
                return Equals(str);
            }

            var path = obj as DirectoryPath;
            if (path != null)
            {
                return Equals(path);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return FullPathEnc.GetHashCode();
        }

        #endregion

        public override string ToString()
        {
            return FullPath;
        }

        #region OverLoaded Operators

        /// <summary>
        /// Handles null on both sides before calling Equals, so comparing to null never throws.
        /// </summary>
        public static bool operator ==(DirectoryPath lhs, DirectoryPath rhs)
        {
            if (ReferenceEquals(lhs, null))
                return ReferenceEquals(rhs, null);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(DirectoryPath lhs, DirectoryPath rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
