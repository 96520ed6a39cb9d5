using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sybelio.IO;

namespace Connecter.IO
{
    public class FilePath : IEquatable<FilePath>
    {
        /// <summary>
        /// Shared instance for null or empty input; its cached fields are pre-filled so no encoder
        /// or parser runs on an empty path.
        /// </summary>
        public static readonly FilePath Empty = new FilePath()
                                                {
                                                    mFullPathEnc = string.Empty,
                                                    mFileName = FileName.Empty,
                                                    mFileExtension = FileExtension.Empty,
                                                    mDirectoryPath = DirectoryPath.Empty
                                                };

        /// <summary>
        /// Caches filled lazily on first access; null means not yet computed.
        /// </summary>
        private string mFullPathEnc;
        private FileName mFileName;
        private FileExtension mFileExtension;
        private DirectoryPath mDirectoryPath;

        /// <summary>
        /// Null or empty input yields the shared Empty instance rather than a new object; other
        /// input is trimmed.
        /// </summary>
        public static FilePath Create(string fileFullPath)
        {
            if (fileFullPath.IsNullOrEmpty())
            {
                return Empty;
            }

            return new FilePath(fileFullPath);
        }

        /// <summary>
        /// The same encoded string is used as both the plain and encoded path, so FullPath holds
        /// the encoded form.
        /// </summary>
        public static FilePath FromEncodedPath(string fileFullPathEnc)
        {
            if (fileFullPathEnc.IsNullOrEmpty())
            {
                return Empty;
            }

            return new FilePath(fileFullPathEnc, fileFullPathEnc);
        }

        /// <summary>
        /// Materialised with ToArray so each path is created once, not again on every enumeration.
        /// </summary>
        public static IEnumerable<FilePath> Create(IEnumerable<string> fileFullPaths)
        {
            return fileFullPaths.Select(p => Create(p)).ToArray();
        }

        /// <summary>
        /// No empty check here, and both strings are trimmed, so a null argument fails in the
        /// constructor.
        /// </summary>
        public static FilePath Create(string fileFullPath, string fullPathEnc)
        {
            return new FilePath(fileFullPath, fullPathEnc);
        }

        private FilePath()
        {
            FullPath = string.Empty;
        }

        private FilePath(string fullPath)
        {
            this.FullPath = fullPath.Trim();
        }

        /// <summary>
        /// Pre-fills the directory, name and extension caches from the parts already at hand, so
        /// they are not parsed again from FullPath.
        /// </summary>
        private FilePath(DirectoryPath directoryPath, FileName fileName)
        {
            mDirectoryPath = directoryPath;
            mFileName = fileName;
            mFileExtension = fileName.Extension;
            FullPath = Path.Combine(mDirectoryPath.FullPath, fileName.Value);
        }

        private FilePath(string fullPath, string fullPathEnc)
        {
            this.FullPath = fullPath.Trim();
            this.mFullPathEnc = fullPathEnc.Trim();
        }

        public string FullPath { get; private set; }

        /// <summary>
        /// Equality and hashing go through this value, so two paths are equal exactly when their
        /// encoded forms match.
        /// </summary>
        public string FullPathEnc
        {
            get
            {
                if (mFullPathEnc == null)
                {
                    mFullPathEnc = FileSystemPathEncoder.EncodeFilePath(FullPath);
                }
                return mFullPathEnc;
            }
        }

        /// <summary>
        /// Returns the platform specific char used for path separation
        /// </summary>
        public char DirectorySeparator => Path.DirectorySeparatorChar;

        /// <summary>
        /// Retrieves a FileName object from the full path
        /// </summary>
        public FileName FileName
        {
            get
            {
                if (mFileName == null)
                {
                    mFileName = FileName.FromPath(FullPath);
                }
                return mFileName;
            }
        }

        public FileExtension FileExtension
        {
            get
            {
                if (mFileExtension == null)
                {
                    mFileExtension = FileExtension.FromPath(FullPath);
                }

                return mFileExtension;
            }
        }

        public DirectoryPath DirectoryPath
        {
            get
            {
                if (mDirectoryPath == null)
                {
                    // Path.GetDirectoryName returns null for a root or empty path, which Create
                    // turns into DirectoryPath.Empty.
                    mDirectoryPath = DirectoryPath.Create(Path.GetDirectoryName(FullPath));
                }
                return mDirectoryPath;
            }
        }

        public bool IsNetworkPath => DirectoryPath.IsNetworkPath;

        /// <summary>
        /// Returns the length of the fileFullPath
        /// </summary>
        public int Length => FullPath.Length;

        /// <summary>
        /// Returns true if this file is located in directory with path specified by directoryPath
        /// </summary>
        public bool IsFromDirectory(DirectoryPath directoryPath)
        {
            // Compares only the immediate directory; a file in a subdirectory gives false.
            return DirectoryPath.FullPathEnc.Equals(directoryPath.FullPathEnc);
        }

        /// <summary>
        /// Returns true if this file is NOT located in directory with path specified by directoryPath
        /// </summary>
        public bool IsNotFromDirectory(DirectoryPath directoryPath)
        {
            return !IsFromDirectory(directoryPath);
        }

        /// <summary>
        /// Returns true if this file is from the same directory as the FilePath given
        /// </summary>
        public bool IsFromSameDirectoryAs(FilePath filePath)
        {
            return DirectoryPath.FullPathEnc.Equals(filePath.DirectoryPath.FullPathEnc);
        }

        /// <summary>
        /// Returns true is file is located in directory with path specified by directoryPath,
        /// or if includeSubdirectories is true, this may be a subdirectory
        /// </summary>
        public bool IsContainedInDirectory(DirectoryPath directoryPath, bool includeSubdirectories)
        {
            if(includeSubdirectories)
            {
                // Plain prefix test on encoded strings, so a sibling whose name starts with the
                // same text also matches unless the encoding ends directories with a separator.
                return FullPathEnc.StartsWith(directoryPath.FullPathEnc);
            }

            return DirectoryPath.FullPathEnc.Equals(directoryPath.FullPathEnc);
        }

        /// <summary>
        /// True only when the paths are equal by encoded form but the raw strings differ, for
        /// example "C:\A.txt" and "C:\a.txt" if the encoding folds case.
        /// </summary>
        public bool IsOnlyCaseDifferent(FilePath other)
        {
            // ReSharper disable once EqualExpressionComparison
            var result = this == other;
            return result && !string.Equals(FullPath, other.FullPath);
        }

        /// <summary>
        /// Returns true if this file has a common parent directory with the given filepath
        /// </summary>
        public bool HasCommonParentWith(FilePath other)
        {
            return GetCommonParentDirectoryWith(other).IsNotNullOrEmpty();
        }

        public RelativeDirectoryPosition GetRelativeDirectoryPositionOf(FilePath other)
        {
            return DirectoryPath.GetRelativePositionOf(other.DirectoryPath);
        }

        /// <summary>
        /// Replaces the current directory path this path with a new directory path
        /// </summary>
        public FilePath ReplaceDirectory(DirectoryPath directoryPath, DirectoryPath with)
        {
            // The containment check uses encoded paths but the cut below uses the raw FullPath
            // length, so both must describe the same prefix.
            if (!IsContainedInDirectory(directoryPath, true))
            {
                throw new ArgumentException("FIlePath must be contained in directoryPath");
            }

            // For "C:\Dev\a\b.txt" moved from "C:\Dev" to "D:\X", the remainder "\a\b.txt" is
            // trimmed to "a\b.txt", giving "D:\X\a\b.txt".
            return new FilePath(Path.Combine(with.FullPath,
                                             this.FullPath.Substring(directoryPath.FullPath.Length)
                                                 .Trim(new[] { Path.DirectorySeparatorChar }))
                );
        }

        /// <summary>
        /// Returns a new FilePath changed by changing only the name of the current directory path
        /// </summary>
        public FilePath ChangeDirectoryPath(DirectoryPath directoryPath)
        {
            return directoryPath.GetFilePath(FileName);
        }

        /// <summary>
        /// Returns a new FilePath changed by changing only the name of the current directory path
        /// </summary>
        public FilePath ChangeDirectoryPath(string directoryFullPath)
        {
            return directoryFullPath.ToDirectoryPath().GetFilePath(FileName);
        }

        /// <summary>
        /// Returns a new FilePath changed by changing only the file name, leaving the rest unchanged
        /// </summary>
        public FilePath ChangeFileName(FileName newName)
        {
            return new FilePath(DirectoryPath,newName);
        }

        /// <summary>
        /// Returns a new FIlePath changed by changing only the file name leaving the path unchanged
        /// </summary>
        public FilePath ChangeNameOnly(string newName)
        {
            // FileExtension.Value is appended as is, so "report" on "C:\d\old.txt" gives
            // "C:\d\report.txt" when the value includes the dot.
            return new FilePath(Path.Combine(DirectoryPath.FullPath, $"{newName}{FileExtension.Value}"));
        }

        /// <summary>
        /// Returns a new FilePath changed by changing the name and extension with the given new file name
        /// Extension SHOULD be included in the given filename
        /// </summary>
        public FilePath ChangeNameAndExtension(string newFileName)
        {
            return new FilePath(Path.Combine(DirectoryPath.FullPath, newFileName));
        }

        /// <summary>
        /// Returns a new FilePath with contents of value appended to the file name, with extensions left as is
        /// </summary>
        public FilePath AppendToFileName(string value)
        {
            // For "C:\d\a.txt" and value "_1", the result is "C:\d\a_1.txt".
            return new FilePath(Path.Combine(DirectoryPath.FullPath,
                                      $"{FileName.NameWithoutExtension}{value}{FileExtension.Value}"));
        }

        /// <summary>
        /// Returns a new FilePath with the new extension
        /// </summary>
        public FilePath ChangeExtension(string extension)
        {
            // The extension is appended verbatim, so the caller supplies the leading dot.
            return new FilePath(Path.Combine(DirectoryPath.FullPath, $"{FileName.NameWithoutExtension}{extension}"));
        }

        public FilePath ChangeExtension(FileExtension extension)
        {
            return ChangeExtension(extension.Value);
        }

        public DirectoryPath GetCommonParentDirectoryWith(FilePath otherFilePath)
        {
            return DirectoryPath.GetCommonParentDirectoryWith(otherFilePath.DirectoryPath);
        }

        public string GetSubPath(DirectoryPath parentDirectoryPath)
        {
            return parentDirectoryPath.GetFileSubPath(this);
        }

        /// <summary>
        /// Returns the ancestors of this directory
        /// </summary>
        public IEnumerable<DirectoryPath> Ancestors()
        {
            return DirectoryPath.AncestorsAndSelf();
        }

        #region IEquatable<FilePath>

        /// <summary>
        /// Matches on encoded paths, so paths that differ only in ways the encoder normalises
        /// compare equal.
        /// </summary>
        public bool Equals(FilePath other)
        {
            return other != null && FullPathEnc.Equals(other.FullPathEnc);
        }

        /// <summary>
        /// Compares against a raw path string; null or empty never equals, even the Empty instance.
        /// </summary>
        public bool Equals(string path)
        {
            return !string.IsNullOrEmpty(path) && DirectoryUtils.EqualPaths(FullPath, path, false);
        }

        /// <summary>
        /// Accepts strings as well as FilePath, so Equals(object) is not symmetric with
        /// string.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var str = obj as string;
            if (str != null)
            {
                return Equals(str);
            }

            var filePath = obj as FilePath;
            if (filePath != null)
            {
                return Equals(filePath);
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
        public static bool operator ==(FilePath lhs, FilePath rhs)
        {
            if (ReferenceEquals(lhs, null))
                return ReferenceEquals(rhs, null);
            return lhs.Equals(rhs);
        }

        public static bool operator !=(FilePath lhs, FilePath rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
