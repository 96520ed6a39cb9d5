/*
 * Models a directory path as an immutable value that keeps a plain full path and a lazily computed
 * encoded form, and answers structural questions about it. Factory methods build instances, and
 * their private constructors may prefill the encoded form and the network flag. Otherwise the
 * first read of `FullPathEnc`, `Name` or `IsNetworkPath` computes and caches the value through
 * `PathUtil` or `DirectoryName`. Equality, hashing and most parent/child tests compare the encoded
 * forms, while the `Parent`, `Root` and `IsRoot` queries work on the plain path through
 * `System.IO`. Child and sibling paths are built with `Path.Combine`, and the cached network flag
 * is passed on when it is already known.
 */
using System;
using System.IO;
using System.Linq;
using sybelio.IO;

namespace Connecter.IO
{
    public class DirectoryPath : IEquatable<DirectoryPath>
    {
        /// <summary>
        /// Shared instance for "no directory", which empty inputs to `Create` and
        /// `TryCreateFromFilePath` return. Its encoded form and network flag are preset, so reading
        /// them never calls `PathUtil` on an empty string.
        /// </summary>
        public static readonly DirectoryPath Empty = new DirectoryPath
        {
            mFullPathEnc = string.Empty,
            mIsNetworkPath = false
        };

        /// <summary>
        /// Returns true with `Empty` for an empty file path, or when the path has no directory part
        /// (e.g. "a.txt"). Returns false with null when the directory part is one character or
        /// holds no separator: "a\b.txt" gives "a" and "dir\b.txt" gives "dir", both rejected,
        /// while "C:\dir\b.txt" gives "C:\dir" and succeeds.
        /// </summary>
        public static bool TryCreateFromFilePath(string fileFullPath, out DirectoryPath directoryPath)
        {
            if (StringUtil.IsNullOrEmpty(fileFullPath))
            {
                directoryPath = Empty;
                return true;
            }

            var directoryFullPath = Path.GetDirectoryName(fileFullPath);
            if (StringUtil.IsNullOrEmpty(directoryFullPath))
            {
                directoryPath = Empty;
                return true;
            }

            if (directoryFullPath.Length == 1 || !directoryFullPath.Contains(Path.DirectorySeparatorChar))
            {
                // can't determine the directory path
                directoryPath = null;
                return false;
            }

            directoryPath = new DirectoryPath(directoryFullPath);
            return true;
        }

        /// <summary>
        /// Hands the result to `onSuccess`. The catch also covers exceptions thrown by `onSuccess`
        /// itself, and all of them are dropped silently when `onError` is null.
        /// </summary>
        public static void TryCreateFromFilePath(string fileFullPath, Action<DirectoryPath> onSuccess, Action<Exception> onError = null)
        {
            try
            {
                var dirPath = FromFilePath(fileFullPath);
                onSuccess.Invoke(dirPath);
            }
            catch (Exception ex)
            {
                if (onError != null) onError.Invoke(ex);
            }
        }

        /// <summary>
        /// Throws `ArgumentException` only when the try-variant reports failure. An empty path
        /// still yields `Empty` and does not throw.
        /// </summary>
        public static DirectoryPath FromFilePath(string fileFullPath)
        {
            DirectoryPath dirPath = null;
            var success = TryCreateFromFilePath(fileFullPath, out dirPath);
            if (!success)
            {
                throw new ArgumentException("Cannot create directory path. File path is invalid");
            }

            return dirPath;
        }

        /// <summary>
        /// The path may be plain or already encoded, since the single-argument constructor detects
        /// and decodes encoded input.
        /// </summary>
        public static DirectoryPath Create(string fullPath)
        {
            if (StringUtil.IsNullOrEmpty(fullPath))
            {
                return Empty;
            }

            return new DirectoryPath(fullPath);
        }

        /// <summary>
        /// Both forms are stored as given after trimming and are not checked against each other. A
        /// null argument fails on `Trim`.
        /// </summary>
        public static DirectoryPath Create(string fullPath, string fullPathEnc)
        {
            return new DirectoryPath(fullPath, fullPathEnc);
        }

        public static DirectoryPath Create(string fullPath, string fullPathEnc, bool isNetworkPath)
        {
            return new DirectoryPath(fullPath, fullPathEnc, isNetworkPath);
        }

        public string FullPath { get; private set; }

        /// <summary>
        /// Returns null at a root, where `GetDirectoryName` gives null, and when the path is empty.
        /// The parent does not carry over the cached network flag or encoded form.
        /// </summary>
        public DirectoryPath Parent
        {
            get
            {
                var parentPath = Path.GetDirectoryName(FullPath);
                if (!String.IsNullOrEmpty(parentPath))
                    return new DirectoryPath(Path.GetDirectoryName(FullPath));

                return null;
            }
        }

        /// <summary>
        /// Unlike `Parent`, returns an empty string for an empty path and null at a root. The path
        /// is resolved through `DirectoryInfo`, so a relative path is made absolute against the
        /// current directory.
        /// </summary>
        public string ParentFullPath
        {
            get
            {
                if (StringUtil.IsNullOrEmpty(FullPath))
                {
                    return string.Empty;
                }

                var directoryInfo = new DirectoryInfo(FullPath);

                if (directoryInfo.Parent != null)
                {
                    return directoryInfo.Parent.FullName;
                }

                return null;
            }
        }

        /// <summary>
        /// An empty path counts as not root. Otherwise a path is root when `DirectoryInfo` reports
        /// no parent, e.g. "C:\".
        /// </summary>
        public bool IsRoot
        {
            get
            {
                if (string.IsNullOrEmpty(FullPath))
                {
                    return false;
                }

                var directoryInfo = new DirectoryInfo(FullPath);

                if (directoryInfo.Parent == null)
                {
                    return true;
                }

                return false;
            }
        }

        public string RootPath
        {
            get
            {
                if (string.IsNullOrEmpty(FullPath))
                {
                    return string.Empty;
                }

                var directoryInfo = new DirectoryInfo(FullPath);

                if (directoryInfo.Root != null)
                {
                    return directoryInfo.Root.FullName;
                }

                return FullPath;
            }
        }

        /// <summary>
        /// Gives `Empty` for an empty path, and otherwise a new instance for the root of the
        /// resolved path, e.g. "C:\" for "C:\a\b".
        /// </summary>
        public DirectoryPath Root
        {
            get
            {
                if (string.IsNullOrEmpty(FullPath))
                {
                    return Empty;
                }

                var directoryInfo = new DirectoryInfo(FullPath);

                if (directoryInfo.Root != null)
                {
                    return new DirectoryPath(directoryInfo.Root.FullName);
                }

                return this;
            }
        }

        private string mFullPathEnc;

        /// <summary>
        /// Computed once from `FullPath` on first read unless a constructor or the `Empty`
        /// initializer already supplied it. Equality and hashing depend on this value.
        /// </summary>
        public string FullPathEnc
        {
            get
            {
                if (mFullPathEnc == null)
                {

                    mFullPathEnc = PathUtil.EncodeDirectoryPath(FullPath);
                }

                return mFullPathEnc;
            }
        }

        private DirectoryName mName;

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

        /// <summary>
        /// Null means "not yet known". Once set, by a constructor or by the first read, the value
        /// is reused and passed on to child paths.
        /// </summary>
        private bool? mIsNetworkPath;
        public bool IsNetworkPath
        {
            get
            {
                if (!mIsNetworkPath.HasValue)
                {
                    mIsNetworkPath = PathUtil.IsNetworkPath(FullPath);
                }

                return mIsNetworkPath.Value;
            }
        }

        public int Length => FullPath.Length;

        private DirectoryPath()
        {
            this.FullPath = string.Empty;
        }

        /// <summary>
        /// Input recognised as encoded is kept, trimmed, as the cached encoded form and decoded
        /// into `FullPath`. Any other input becomes `FullPath` directly, and its encoded form is
        /// computed later on demand.
        /// </summary>
        private DirectoryPath(string fullPath)
        {
            if (PathUtil.IsDirectoryPathEnc(fullPath))
            {
                mFullPathEnc = fullPath.Trim();
                this.FullPath = PathUtil.DecodeDirectoryPath(fullPath);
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
        /// Skips the encoded-input check of the single-argument constructor and presets the network
        /// flag. Only the child-path builders use it.
        /// </summary>
        private DirectoryPath(string fullPath, bool isNetworkPath)
        {
            this.FullPath = fullPath.Trim();
            this.mIsNetworkPath = isNetworkPath;
        }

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

        public bool IsSubdirectoryOf(string fullPath)
        {
            return PathUtil.IsSubdirectoryOf(FullPath, fullPath);
        }

        public bool IsSubdirectoryOf(DirectoryPath path)
        {
            return PathUtil.IsSubdirectoryOf(FullPath, path.FullPath);
        }

        public bool IsDirectSubdirectoryOf(string fullPath)
        {
            return PathUtil.IsDirectSubdirectoryOf(FullPath, fullPath);
        }

        public bool IsDirectSubdirectoryOf(DirectoryPath path)
        {
            return PathUtil.IsDirectSubdirectoryOf(FullPath, path.FullPath);
        }

        /// <summary>
        /// Plain prefix test on the encoded strings. A null argument gives false rather than
        /// throwing.
        /// </summary>
        public bool IsEqualToOrSubdirectoryOf(DirectoryPath path)
        {
            return path != null && FullPathEnc.StartsWith(path.FullPathEnc);
        }

        /// <summary>
        /// Same prefix test as `IsEqualToOrParentOf`, with the argument's position swapped, but it
        /// excludes paths whose encoded form equals this one.
        /// </summary>
        public bool IsParentOf(DirectoryPath path)
        {
            return path.FullPathEnc != FullPathEnc && path.FullPathEnc.StartsWith(FullPathEnc);
        }

        /// <summary>
        /// Also returns true when the file sits directly in this directory, because it delegates to
        /// the equal-or-parent test on the file's directory.
        /// </summary>
        public bool IsParentOf(FilePath filePath)
        {
            return IsEqualToOrParentOf(filePath.DirectoryPath);
        }

        public bool IsEqualToOrParentOf(string directoryFullPath)
        {
            return IsEqualToOrParentOf(Create(directoryFullPath));
        }

        public bool IsEqualToOrParentOf(DirectoryPath path)
        {
            return path != null && path.FullPathEnc.StartsWith(FullPathEnc);
        }

        public string GetDirectChildPathOf(string fullPath)
        {
            return PathUtil.GetDirectChildPathOf(FullPath, fullPath);
        }

        public DirectoryPath GetDirectChildPathOf(DirectoryPath path)
        {
            return StringUtil.ToDirectoryPath(PathUtil.GetDirectChildPathOf(FullPath, path.FullPath));
        }

        /// <summary>
        /// Skips this path plus one separator, unless this path already ends with one. With "C:\a"
        /// and child "C:\a\b\c", start is 5 and the result is "b\c". With "C:\" and "C:\a", start
        /// is 3 and the result is "a". A child that is not longer gives an empty string. The child
        /// is not checked to lie under this path.
        /// </summary>
        public string GetSubPath(DirectoryPath childPath)
        {
            if (childPath.FullPath.Length <= FullPath.Length)
            {
                return string.Empty;
            }
            var start = FullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? FullPath.Length : FullPath.Length + 1;
            return childPath.FullPath.Substring(start);
        }

        /// <summary>
        /// At a root there is no parent, so the result is a path made of the new name alone.
        /// </summary>
        public DirectoryPath ChangeName(string newName)
        {
            if(!IsRoot)
                return Parent.GetChildDirectoryPath(newName);

            return Create(newName);
        }

        public DirectoryPath ChangeName(DirectoryName newName)
        {
            if(!IsRoot)
                return Parent.GetChildDirectoryPath(newName);

            return Create(newName.Value);
        }

        /// <summary>
        /// When there is no parent (a root or a bare name), the new parent itself is returned and
        /// this path's name is dropped.
        /// </summary>
        public DirectoryPath ChangeParent(DirectoryPath newParent)
        {
            return Parent == null ? newParent : newParent.GetChildDirectoryPath(Name);
        }

        public DirectoryPath GetDirectChildDirectoryPathOf(DirectoryPath path)
        {
            return new DirectoryPath(PathUtil.GetDirectChildPathOf(FullPath, path.FullPath));
        }

        /// <summary>
        /// When the network flag is already known it is copied to the child, so the child never has
        /// to work it out again.
        /// </summary>
        public DirectoryPath GetChildDirectoryPath(string childDirectorySubPath)
        {
            var childDirPath = Path.Combine(FullPath, childDirectorySubPath);

            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirPath);

            }

            return new DirectoryPath(childDirPath, mIsNetworkPath.Value);
        }

        /// <summary>
        /// With no arguments, this instance itself is returned.
        /// </summary>
        public DirectoryPath GetChildDirectoryPath(params string[] paths)
        {
            if (paths.IsEmpty())
            {
                return this;
            }

            var childDirPath = Path.Combine(new[] { FullPath }.Concat(paths).ToArray());

            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirPath);

            }

            return new DirectoryPath(childDirPath, mIsNetworkPath.Value);
        }

        public DirectoryPath GetChildDirectoryPath(DirectoryName dirName)
        {
            var childDirPath = Path.Combine(FullPath, dirName.Value);

            if (!mIsNetworkPath.HasValue)
            {
                return new DirectoryPath(childDirPath);

            }

            return new DirectoryPath(childDirPath, mIsNetworkPath.Value);
        }

        public FilePath GetFilePath(string fileName)
        {
            return IO.FilePath.Create(Path.Combine(FullPath, fileName));
        }

        public FilePath GetFilePath(params string[] paths)
        {
            return IO.FilePath.Create(Path.Combine(new[] { FullPath }.Concat(paths).ToArray()));
        }

        public FilePath GetFilePath(FileName fileName)
        {
            return IO.FilePath.Create(Path.Combine(FullPath, fileName.Value));
        }

        /// <summary>
        /// The first entry is always the root (an empty string for an empty path). The remainder
        /// after the root is split on the separator, so "C:\a\b" gives "C:\" plus the pieces of
        /// "a\b".
        /// </summary>
        public System.Collections.Generic.List<string> GetDirectoryNamesInPath()
        {
            var list = new System.Collections.Generic.List<string>();
            var root = RootPath;
            list.Add(root);

            if (FullPath.Length > root.Length)
            {
                var other = FullPath.Substring(root.Length);
                list.AddRange(other.ToStringArray(Path.DirectorySeparatorChar));
            }

            return list;
        }

        /// <summary>
        /// Assumes this path begins with `directoryPath`: that prefix's length is cut off, edge
        /// separators are trimmed and the rest is joined to `with`. "C:\src\x\y" with "C:\src" and
        /// "D:\dst" gives "D:\dst\x\y".
        /// </summary>
        public DirectoryPath ReplaceDirectory(DirectoryPath directoryPath, DirectoryPath with)
        {
            return new DirectoryPath(Path.Combine(with.FullPath,
                    FullPath.Substring(directoryPath.FullPath.Length).Trim(Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Compares the encoded forms, matching `GetHashCode`.
        /// </summary>
        public bool Equals(DirectoryPath path)
        {
            return path != null && FullPathEnc.Equals(path.FullPathEnc);
        }

        /// <summary>
        /// String comparison goes through `DirectoryUtils.EqualPaths` on the plain path, not the
        /// encoded form, and an empty string never matches.
        /// </summary>
        public bool Equals(string path)
        {
            return !string.IsNullOrEmpty(path) && DirectoryUtils.EqualPaths(FullPath, path, false);
        }

        /// <summary>
        /// Strings are tried before `DirectoryPath`. Any other object falls back to reference
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            var s = obj as string;
            if (s != null)
            {
                return Equals(s);
            }

            var p = obj as DirectoryPath;
            if (p != null)
            {
                return Equals(p);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return FullPathEnc.GetHashCode();
        }

        public override string ToString()
        {
            return FullPath;
        }

        /// <summary>
        /// Only a null left side needs handling here, because `Equals` already returns false for a
        /// null argument.
        /// </summary>
        public static bool operator ==(DirectoryPath lhs, DirectoryPath rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);

        }

        public static bool operator !=(DirectoryPath lhs, DirectoryPath rhs)
        {
            return !(lhs == rhs);
        }
    }
}
