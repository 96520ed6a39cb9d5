/*
 * Models a file path as an immutable value holding the plain path plus lazily cached parts: the
 * encoded form, the file name, the extension and the containing `DirectoryPath`. Each part is
 * derived from `FullPath` on first read, unless the constructor or the `Empty` initializer already
 * set it. Renaming, re-extending and relocating methods build new instances from the directory
 * part and pieces of the name. Equality and hashing use the encoded form, so two instances are
 * equal exactly when their encoded paths match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.IO;

namespace Connecter.IO
{
    public class FilePath : IEquatable<FilePath>
    {
        /// <summary>
        /// Shared result for empty input. All cached parts are preset, so none of them is ever
        /// derived from an empty string.
        /// </summary>
        public static readonly FilePath Empty = new FilePath
        {
            mFullPathEnc = string.Empty,
            mFileName = FileName.Empty,
            mFileExtension = FileExtension.Empty,
            mDirectoryPath = DirectoryPath.Empty
        };

        public static FilePath Create(string fileFullPath)
        {
            if (StringUtil.IsNullOrEmpty(fileFullPath))
            {
                return Empty;
            }

            return new FilePath(fileFullPath);
        }

        /// <summary>
        /// The given string is stored both as the plain path and as the cached encoded form.
        /// </summary>
        public static FilePath FromEncodedPath(string fileFullPathEnc)
        {
            if (StringUtil.IsNullOrEmpty(fileFullPathEnc))
            {
                return Empty;
            }

            return new FilePath(fileFullPathEnc, fileFullPathEnc);
        }

        /// <summary>
        /// `ToArray` runs `Create` for every path straight away instead of deferring it to
        /// enumeration.
        /// </summary>
        public static IEnumerable<FilePath> Create(IEnumerable<string> fileFullPaths)
            => fileFullPaths.Select(p => Create(p)).ToArray();

        public static FilePath Create(string fileFullPath, string fullPathEnc)
        {
            return new FilePath(fileFullPath, fullPathEnc);
        }

        public string FullPath { get; private set; }

        private string mFullPathEnc;

        public string FullPathEnc
        {
            get
            {
                if (mFullPathEnc == null)
                {
                    mFullPathEnc = PathUtil.EncodeFilePath(FullPath);
                }

                return mFullPathEnc;
            }
        }

        private FileName mFileName;

        public FileName FileName
        {
            get
            {
                if (mFileName == null)
                {
                    mFileName = Connecter.IO.FileName.FromPath(FullPath);
                }

                return mFileName;
            }
        }

        private FileExtension mFileExtension;

        public FileExtension FileExtension
        {
            get
            {
                if (mFileExtension == null)
                {
                    mFileExtension = Connecter.IO.FileExtension.FromPath(FullPath);
                }

                return mFileExtension;
            }
        }

        private DirectoryPath mDirectoryPath;

        /// <summary>
        /// The directory of a file at a root, such as "C:\f.txt", is "C:\". A bare file name has no
        /// directory part and gets `DirectoryPath.Empty`.
        /// </summary>
        public DirectoryPath DirectoryPath
        {
            get
            {
                if (mDirectoryPath == null)
                {
                    mDirectoryPath = DirectoryPath.Create(System.IO.Path.GetDirectoryName(FullPath));
                }

                return mDirectoryPath;
            }
        }

        public bool IsNetworkPath
        {
            get { return DirectoryPath.IsNetworkPath; }
        }

        private FilePath()
        {
            this.FullPath = string.Empty;
        }

        private FilePath(string fullPath)
        {
            this.FullPath = fullPath.Trim();
        }

        /// <summary>
        /// Presets the directory, name and extension from the given parts, so renaming does not
        /// parse the new path again.
        /// </summary>
        private FilePath(DirectoryPath directoryPath, FileName fileName)
        {
            this.mDirectoryPath = directoryPath;
            this.mFileName = fileName;
            this.mFileExtension = fileName.Extension;

            FullPath = System.IO.Path.Combine(mDirectoryPath.FullPath, fileName.Value);
        }

        private FilePath(string fullPath, string fullPathEnc)
        {
            this.FullPath = fullPath.Trim();
            this.mFullPathEnc = fullPathEnc.Trim();
        }

        public bool IsFromDirectory(DirectoryPath directoryPath)
        {
            return DirectoryPath.FullPathEnc.Equals(directoryPath.FullPathEnc);
        }

        /// <summary>
        /// For an encoded directory "c:/a", the encoded file "c:/ab/f" fails, because the character
        /// after the prefix is 'b', while "c:/a/f" passes. An encoded directory that is empty or
        /// ends in a separator matches any file path that starts with it.
        /// </summary>
        public bool IsContainedInDirectory(DirectoryPath directoryPath, bool includeSubdirectories)
        {
            // With subdirectories this is a prefix match on the encoded forms that must end at a
            // separator. Without them, the file's own directory must equal directoryPath.
            if (includeSubdirectories)
            {
                var dirEnc = directoryPath.FullPathEnc;
                return FullPathEnc.StartsWith(dirEnc)
                    && (dirEnc.Length == 0 || IsSeparator(dirEnc[dirEnc.Length - 1])
                        || (FullPathEnc.Length > dirEnc.Length && IsSeparator(FullPathEnc[dirEnc.Length])));
            }

            return DirectoryPath.FullPathEnc.Equals(directoryPath.FullPathEnc);
        }

        private static bool IsSeparator(char c)
        {
            return c == System.IO.Path.DirectorySeparatorChar || c == System.IO.Path.AltDirectorySeparatorChar;
        }

        /// <summary>
        /// The relative part is cut from the plain path using the plain directory length, then edge
        /// separators are trimmed and the rest is joined to `with`.
        /// </summary>
        public FilePath ReplaceDirectory(DirectoryPath directoryPath, DirectoryPath with)
        {
            if (!IsContainedInDirectory(directoryPath, true))
            {
                throw new ArgumentException("FIlePath must be contained in directoryPath");
            }

            return new FilePath(System.IO.Path.Combine(with.FullPath,
                    FullPath.Substring(directoryPath.FullPath.Length).Trim(System.IO.Path.DirectorySeparatorChar)));
        }

        public FilePath ChangeFileName(FileName newName)
        {
            return new FilePath(DirectoryPath, newName);
        }

        /// <summary>
        /// The extension value is appended exactly as stored, with no separator added.
        /// </summary>
        public FilePath ChangeNameOnly(string newName)
        {
            return new FilePath(
                System.IO.Path.Combine(DirectoryPath.FullPath,
                    string.Format("{0}{1}", newName, FileExtension.Value)));
        }

        public FilePath ChangeNameAndExtension(string newFileName)
        {
            return new FilePath(
                System.IO.Path.Combine(DirectoryPath.FullPath, newFileName));
        }

        /// <summary>
        /// Inserts `value` between the bare name and the extension: "report" with "_1" gives
        /// "report_1" followed by the old extension.
        /// </summary>
        public FilePath AppendToFileName(string value)
        {
            return new FilePath(
                System.IO.Path.Combine(DirectoryPath.FullPath,
                    string.Format("{0}{1}{2}", FileName.NameWithoutExtension, value, FileExtension.Value)));
        }

        /// <summary>
        /// The new extension is appended exactly as given, so any separator character must be part
        /// of the argument.
        /// </summary>
        public FilePath ChangeExtension(string extension)
        {
            return new FilePath(
                System.IO.Path.Combine(DirectoryPath.FullPath,
                    string.Format("{0}{1}", FileName.NameWithoutExtension, extension)));
        }

        public FilePath ChangeExtension(FileExtension extension)
        {
            return ChangeExtension(extension.Value);
        }

        /// <summary>
        /// Compares the encoded forms, matching `GetHashCode`.
        /// </summary>
        public bool Equals(FilePath other)
        {
            return other != null && FullPathEnc.Equals(other.FullPathEnc);
        }

        /// <summary>
        /// Comparing with a string uses the plain path via `DirectoryUtils`, and an empty string
        /// never matches.
        /// </summary>
        public bool Equals(string path)
        {
            return !string.IsNullOrEmpty(path) && DirectoryUtils.EqualPaths(FullPath, path, false);
        }

        public override bool Equals(object obj)
        {
            var s = obj as string;
            if (s != null)
            {
                return Equals(s);
            }

            var p = obj as FilePath;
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
        /// `Equals` handles a null right side, so only a null left side is checked here.
        /// </summary>
        public static bool operator ==(FilePath lhs, FilePath rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }

            return lhs.Equals(rhs);

        }

        public static bool operator !=(FilePath lhs, FilePath rhs)
        {
            return !(lhs == rhs);
        }
    }
}
