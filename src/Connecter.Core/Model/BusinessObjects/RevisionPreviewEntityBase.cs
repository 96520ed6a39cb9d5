/*
 * Stores preview metadata as strings and exposes it through IRevisionPreview as typed values
 * converted on each read. Derived classes decide where the preview is stored.
 */
using System;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
    public abstract class RevisionPreviewEntityBase : IRevisionPreview
    {
        #region - Properties -

        public long ID { get; protected set; }

        #endregion

        /// <summary>
        /// Each subclass supplies its own storage location. The variant preview, for example,
        /// reuses its variant's location.
        /// </summary>
        public abstract StorageLocation StorageLocation { get; }

        public Guid Guid { get; protected set; }

        public SHA256Hash Hash { get; protected set; }
        public String FileName { get; protected set; }
        public string PreviewFormat { get; protected set; }
        public string ThumbnailHash { get; protected set; }
        public string ThumbnailFormat { get; protected set; }

        /// <summary>
        /// These explicit implementations convert the stored strings through StringUtil on every
        /// access; the public string properties remain the stored form.
        /// </summary>
        FileName IRevisionPreview.FileName => Connecter.StringUtil.ToFileName(FileName);
        SHA256Hash IRevisionPreview.ThumbnailHash => Connecter.StringUtil.ToSHA256Hash(ThumbnailHash);
        FileExtension IRevisionPreview.ThumbnailFormat => Connecter.StringUtil.ToFileExtension(ThumbnailFormat);
        FileExtension IRevisionPreview.PreviewFormat => Connecter.StringUtil.ToFileExtension(PreviewFormat);
    }
}
