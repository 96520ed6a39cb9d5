/*
 * Models a variant file attached to an item version and exposes it through several revision
 * interfaces. The explicit interface members give fallback values when the owning Version is not
 * set. Previews are stored in a subfolder named from the variant's Guid. The review file name
 * combines the item's name, the version number and the variant's timestamp.
 */
using System;
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Cryptography;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Model.BusinessObjects
{
    public class VersionVariantEntity : RevisionEntityBase, IVersionVariant, IRevision, IRevisionDetails
    {
        #region - Properties -

        public VersionEntity Version { get; private set; }
        public long VersionID { get; private set; }
        public IList<VersionVariantPreviewEntity> Previews { get; private set; }

        /// <summary>
        /// With no Version loaded, these members return -1 for the number, 0 for the ID and
        /// Guid.Empty for the Guid instead of throwing.
        /// </summary>
        int     IVersionVariant.VersionNumber => (Version != null) ? (Version.VersionNumber) : (-1);
        public StorageLocation StorageLocation => StorageLocation.Subfolder(Guid);
        long    IVersionVariant.VersionID => (Version != null) ? (Version.ID) : (0);
        Guid    IVersionVariant.VersionGuid => (Version != null) ? (Version.Guid) : (Guid.Empty);

        IEnumerable<IRevisionPreview> IRevision.Previews => Previews;
        FileName IRevision.FileName => Connecter.StringUtil.ToFileName(FileName);

        RevisionType IRevisionDetails.RevisionType => RevisionType.Variant;

        #endregion

        #region - Initialization -

        /// <summary>
        /// The parameterless constructor only creates the empty Previews list; the public
        /// constructor chains to it so that list is never null.
        /// </summary>
        private VersionVariantEntity()
        {
            Previews = new List<VersionVariantPreviewEntity>();
        }

        public VersionVariantEntity(Guid guid, VersionEntity versionEntity, VersionPublisher publisher, string description, SHA256Hash hash, String fileName, long fileSize) : this()
        {
            Guid          = guid;
            Version       = versionEntity;
            Publisher     = publisher;
            Description   = description;
            Hash          = hash;
            FileName      = fileName;
            FileSize      = fileSize;
            // The timestamp is taken in UTC at construction, not passed in.
            Timestamp     = DateTime.UtcNow;
        }

        #endregion

        /// <summary>
        /// Only another VersionVariantEntity with the same ID counts as the same revision; any
        /// other revision type returns false.
        /// </summary>
        public bool IsSameRevisionAs(IRevisionDetails other)
        {
            var otherAsVariant = other as VersionVariantEntity;
            if (otherAsVariant == null)
            {
                return false;
            }
            return otherAsVariant.ID == ID;
        }

        public FileName GetReviewFileName(FileName itemFileName)
        {
            // GetReviewFileName reads Version.VersionNumber directly, so it needs Version to be
            // set. The variant's own file name is added only when it differs from the item's.
            if (itemFileName.Equals(FileName))
            { // <FileName>_v<#VersionNumber>_var_<DateTime>
                return itemFileName.AppendToName("_v{0}_var_{1}", Version.VersionNumber, GetDateTimeFileNameSuffix());
            }
            else
            { // <FileName>_v<#VersionNumber>_var_<VersionFileName>_<DateTime>
                return itemFileName.AppendToName("_v{0}_var_{1}_{2}", Version.VersionNumber, FileName, GetDateTimeFileNameSuffix());
            }
        }

        private string GetDateTimeFileNameSuffix()
        {
            // Spaces, periods and colons in the formatted timestamp each become an underscore, so
            // the text can be used inside a file name.
            return Timestamp.ToConnecterDateAndTimeWithSeconds().Replace(" ", "_").Replace(".", "_").Replace(":", "_");
        }
    }
}
