using System;
using Connecter;
using Connecter.Cryptography;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.DataAccess
{
    /// <summary>
    /// Defines relevant information for a file cache object.
    /// </summary>
    public abstract class CachedFileInfoBase
    {
        /// <summary>
        /// Indicates whether this object offers valid and up to date information of the cached file.
        /// </summary>
        public bool IsValidCacheObject { get; private set; }

        /// <summary>
        /// The current logical identity of the file.
        /// </summary>
        public FileIdentity FileIdentity { get; private set; }

        /// <summary>
        /// The validity flag and the identity are set once here and cannot be changed afterwards by
        /// derived classes.
        /// </summary>
        protected CachedFileInfoBase(bool isValidCacheObject, FileIdentity fileIdentity)
        {
            this.IsValidCacheObject = isValidCacheObject;
            this.FileIdentity = fileIdentity;
        }
    }

    /// <summary>
    /// HasCachedRenderer is stored separately from Renderer, so a renderer value can be present
    /// even when this flag is false.
    /// </summary>
    public class C4dCachedFileInfo : CachedFileInfoBase
    {
        public bool HasCachedRenderer { get; private set; }

        /// <summary>
        /// Gets the cached renderer if any. Otherwise returns <see cref="string.Empty"/>.
        /// </summary>
        public string Renderer { get; private set; }

        /// <summary>
        /// The constructor does not check that hasCachedRenderer agrees with renderer being empty
        /// or not. Callers must keep the two consistent.
        /// </summary>
        public C4dCachedFileInfo(bool isValidCacheObject, FileIdentity fileIdentity, bool hasCachedRenderer, string renderer)
            : base(isValidCacheObject, fileIdentity)
        {
            this.Renderer = renderer;
            this.HasCachedRenderer = hasCachedRenderer;
        }
    }

    public class MaxCachedFileInfo : CachedFileInfoBase
    {
        public bool HasCachedMaxVersion { get; private set; }

        public bool HasCachedRenderer { get; private set; }

        /// <summary>
        /// Gets the cached max version if any. Otherwise returns <see cref="string.Empty"/>.
        /// </summary>
        public string MaxVersion { get; private set; }

        /// <summary>
        /// Gets the cached renderer if any. Otherwise returns <see cref="string.Empty"/>.
        /// </summary>
        public string Renderer { get; private set; }

        /// <summary>
        /// Each flag pairs with its own string: hasCachedMaxVersion goes with maxVersion, and
        /// hasCachedMaxRenderer goes with renderer. Both are assigned by position, so the argument
        /// order matters.
        /// </summary>
        public MaxCachedFileInfo(bool isValidCacheObject, FileIdentity fileIdentity, bool hasCachedMaxVersion, bool hasCachedMaxRenderer, string maxVersion, string renderer)
            : base(isValidCacheObject, fileIdentity)
        {
            this.Renderer = renderer;
            this.MaxVersion = maxVersion;
            this.HasCachedRenderer = hasCachedMaxRenderer;
            this.HasCachedMaxVersion = hasCachedMaxVersion;
        }
    }

    public class ContentHashFileInfo : CachedFileInfoBase
    {
        /// <summary>
        /// This is a shared sentinel whose identity uses int.MinValue and DateTime.MinValue, so it
        /// stands for no real file. It is always marked invalid.
        /// </summary>
        public static readonly ContentHashFileInfo NonCached = ContentHashFileInfo.Invalid(new FileIdentity(int.MinValue, DateTime.MinValue, String.Empty));

        /// <summary>
        /// Creates an invalid <see cref="ContentHashFileInfo"/> object.
        /// </summary>
        /// <param name="fileIdentity">The identity of the file for which information are cached.</param>
        /// <returns>An invalid file hash cache object.</returns>
        public static ContentHashFileInfo Invalid(FileIdentity fileIdentity)
        {
            // The invalid object keeps the file identity supplied by the caller while carrying an
            // empty hash.
            return new ContentHashFileInfo(false, fileIdentity, SHA256Hash.Emtpy);
        }

        /// <summary>
        /// Gets the content hash of the file.
        /// </summary>
        public SHA256Hash Hash { get; private set; }

        public ContentHashFileInfo(bool isValidCacheObject, FileIdentity fileIdentity, SHA256Hash hash)
            : base(isValidCacheObject, fileIdentity)
        {
            this.Hash = hash;
        }
    }
}
