#region Namespaces
using System;
#endregion
namespace Connecter.IO
{
    /// <summary>
    /// File name.
    /// </summary>
    public class FileName : PathItemBase<FileName>
    {
        /// <summary>
        /// Null until Extension is first read, then cached. Empty and the constructors that receive
        /// an extension set it up front, so it is not derived again.
        /// </summary>
        private FileExtension mExtension;

        #region Static
        /// <summary>
        /// Shortcut to create a FileName instance with a full path or with a simple name.
        /// </summary>
        /// <param name="value">Ex: c:\temp\font.fbx or font.fbx</param>
        /// <remarks>Ex: FileName.Create("myfile.txt") or FileName.Create(@"c:\app\myfile.txt")</remarks>
        public static FileName Create(string value)
        {
            // Null or empty input returns the shared Empty instance, not a new object or null.
            if (StringUtil.IsNullOrEmpty(value))
            {
                return Empty;
            }

            // The whole string is kept as Value, directory included. Only FromPath strips the
            // directory.
            return new FileName(value);
        }

        public static FileName FromPath(string filePath)
        {
            if (StringUtil.IsNullOrEmpty(filePath))
            {
                return Empty;
            }

            // Only the last segment is kept. "c:\temp\font.fbx" gives Value "font.fbx".
            return new FileName(System.IO.Path.GetFileName(filePath));
        }

        /// <summary>
        /// Empty name (not null).
        /// </summary>
        public static readonly FileName Empty = new FileName()
        {
            Value = string.Empty,
            NameWithoutExtension = string.Empty,
            mExtension = FileExtension.Empty,
        };
        #endregion


        #region Properties

        /// <summary>
        /// File name.
        /// </summary>
        public string Value
        {
            get;
            private set;
        }

        /// <summary>
        /// File name without extension.
        /// </summary>
        public string NameWithoutExtension
        {
            get;
            private set;
        }

        /// <summary>
        /// File name extension.
        /// </summary>
        public FileExtension Extension
        {
            get
            {
                if (mExtension == null)
                {
                    // Derived from Value on first use. A null passed to
                    // ChangeExtension(FileExtension) also ends up here.
                    mExtension = FileExtension.FromPath(Value);
                }

                return mExtension;
            }
        }

        /// <summary>
        /// Indicates if the file name has an extension.
        /// </summary>
        public bool HasExtension
        {
            // Extension never returns null here, so the IsNullOrEmpty extension sees either Empty
            // or a derived value.
            get { return !Extension.IsNullOrEmpty(); }
        }

        /// <summary>
        /// Indicates if the file name has a name without extension.
        /// </summary>
        public bool HasNameWithoutExtension
        {
            get { return !StringUtil.IsNullOrEmpty(NameWithoutExtension); }
        }
        #endregion


        #region Constructors

        private FileName()
        {
        }

        private FileName(string value)
        {
            // Trimming makes " a.txt " and "a.txt" the same name for equality and hashing. A null
            // value throws, which is why callers go through Create or build the string themselves.
            Value = value.Trim();
            // GetFileNameWithoutExtension also drops any directory. For Value "c:\temp\font.fbx"
            // this gives "font", so the helpers that rebuild from it lose the directory.
            NameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(Value);
        }

        private FileName(string value, FileExtension extension)
        {
            Value = value.Trim();
            NameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(Value);
            // Reuses the caller's extension instance so it is not derived again from the new
            // Value.
            mExtension = extension;
        }
        #endregion


        #region Methods
        /// <summary>
        /// Indicates whether <paramref name="text">this name contains an input string, ignoring case.</paramref>
        /// </summary>
        /// <returns><b>true</b> si this name contains an input string, ignoring case.</returns>
        public bool ContainsInName(string text)
        {
            return StringUtil.Contains(Value, text, false);
        }


        /// <summary>
        /// Indicates whether the filename has invalid characters.
        /// </summary>
        /// <returns><b>true</b> if the filname has invalid characters.</returns>
        public bool ContainsInvalidChars()
        {
            return PathUtil.HasInvalidCharsInPath(Value);
        }

        /// <summary>
        /// Appends string to the end of the filename but before extensions.
        /// </summary>
        /// <param name="value">String to append.</param>
        /// <returns>Returns a new FileName object.</returns>
        public FileName AppendToName(string value)
        {
            // Rebuilt from NameWithoutExtension, so a Value holding a full path comes back as a
            // bare name. For "c:\temp\font.fbx" with "_v2" the name part becomes "font_v2".
            return new FileName(string.Format("{0}{1}{2}", NameWithoutExtension, value, Extension.Value), Extension);
        }

        /// <summary>
        /// Appends string to the end of the filename but before extensions.
        /// </summary>
        /// <param name="format">Format to append.</param>
        /// <param name="args">See format.</param>
        /// <returns>Returns a new FileName object.</returns>
        public FileName AppendToName(string format, params object[] args)
        {
            return AppendToName(string.Format(format, args));
        }


        /// <summary>
        /// Adds a prefix to the filename (includes extensions).
        /// </summary>
        /// <param name="prefix">String to add as a prefix.</param>
        /// <returns>Returns a new FileName object.</returns>
        public FileName AddPrefix(string prefix)
        {
            return new FileName(string.Format("{0}{1}", prefix, Value), Extension);
        }

        /// <summary>
        /// Adds a prefix to the filename (includes extensions).
        /// </summary>
        /// <param name="format">Format to add as a prefix.</param>
        /// <param name="args">See format.</param>
        /// <returns>Returns a new FileName object.</returns>
        public FileName AddPrefix(string format, params object[] args)
        {
            return AddPrefix(string.Format(format, args));
        }


        /// <summary>
        /// Replace the name part of a file (include any extensions).
        /// </summary>
        /// <param name="newName">New name.</param>
        /// <returns>New FileName instance.</returns>
        public FileName ReplaceName(string newName)
        {
            return new FileName(string.Format("{0}{1}", newName, Extension), Extension);
        }

        /// <summary>
        /// Replace the name part of a file (include any extensions).
        /// </summary>
        /// <param name="format">Format of the new name.</param>
        /// <param name="args">See format.</param>
        /// <returns>New FileName instance.</returns>
        public FileName ReplaceName(string format, params object[] args)
        {
            return ReplaceName(string.Format(format, args));
        }


        /// <summary>
        /// Replace extension of the filename without modifying the name.
        /// </summary>
        /// <param name="extension">New extension.</param>
        /// <returns>New FileName instance.</returns>
        public FileName ChangeExtension(string extension)
        {
            // Goes through Create, so an empty name plus an empty extension yields Empty. A
            // non-empty result has its extension derived lazily from the new Value.
            return FileName.Create(string.Format("{0}{1}", NameWithoutExtension, extension));
        }

        /// <summary>
        /// Replace extension of the filename without modifying the name.
        /// </summary>
        /// <param name="extension">New extension.</param>
        /// <returns>New FileName instance.</returns>
        public FileName ChangeExtension(FileExtension extension)
        {
            // A null extension writes nothing after the name. It also leaves mExtension null, so
            // Extension is derived again from the new Value.
            return new FileName(string.Format("{0}{1}", NameWithoutExtension, extension == null ? string.Empty : extension.Value), extension);
        }
        #endregion


        #region Override

        protected override bool EqualsCore(FileName other)
        {
            // Comparison is ordinal and ignores case, so "A.TXT" equals "a.txt".
            return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        protected override bool EqualsCore(string value)
        {
            return string.Equals(value, Value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lowercasing first gives names that differ only in letter case the same hash, which keeps
        /// hashing in step with the case-insensitive equality.
        /// </summary>
        protected override int GetHashCodeCore()
        {
            return Value.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
        #endregion
    }
}
