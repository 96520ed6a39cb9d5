/*
 * Models stored metadata for an asset file. AssetMetadataData ties a metadata object to an id, a
 * file path and the file timestamp it was computed for. The typed views and checks let callers
 * pick the right AssetMetadata subtype, and AssetMetadataTimestamp provides value equality over
 * size and dates, so a changed file can be detected. The remaining classes are the concrete
 * metadata kinds, each reporting its own AssetMetadataType.
 */
using System.Drawing;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using sybelio;
using Connecter.Common;
using Connecter.Model;
using Connecter.IO;

namespace Connecter.Model.Items
{
    public class AssetMetadataData
    {
        public long ID { get; private set; }
        public FilePath FilePath { get; private set; }
        public AssetMetadataTimestamp Timestamp { get; private set; }
        public AssetMetadata Metadata { get; private set; }

        /// <summary>
        /// These checks read Metadata.Type, so they throw if Metadata is null, whereas
        /// IsMaxAssetMetadata tests the cast and just returns false.
        /// </summary>
        public bool IsImageMetadata => Metadata.Type == AssetMetadataType.Image;
        public bool IsMaxAssetMetadata => MaxAssetMetadata != null;
        public bool IsVideoMetadata => Metadata.Type == AssetMetadataType.Video;
        public bool IsAudioMetadata => Metadata.Type == AssetMetadataType.Audio;
        public bool IsRfaAssetMetadata => Metadata.Type == AssetMetadataType.Rfa;
        public bool IsRvtAssetMetadata => Metadata.Type == AssetMetadataType.Rvt;

        /// <summary>
        /// Each view uses an `as` cast and is null when Metadata is a different subtype, so check
        /// the matching Is flag first. Sbsar and Zip metadata have no view here.
        /// </summary>
        public MaxAssetMetadata MaxAssetMetadata => Metadata as MaxAssetMetadata;
        public ImageAssetMetadata ImageAssetMetadata => Metadata as ImageAssetMetadata;
        public VideoAssetMetadata VideoAssetMetadata => Metadata as VideoAssetMetadata;
        public AudioAssetMetadata AudioAssetMetadata => Metadata as AudioAssetMetadata;
        public RfaAssetMetadata RfaAssetMetadata => Metadata as RfaAssetMetadata;
        public RvtAssetMetadata RvtAssetMetadata => Metadata as RvtAssetMetadata;

        public AssetMetadataData(long id, FilePath filePath, AssetMetadataTimestamp timestamp, AssetMetadata metadata)
        {
            ID = id;
            FilePath = filePath;
            Timestamp = timestamp;
            Metadata = metadata;
        }
    }

    /// <summary>
    /// Two timestamps are equal only when size, creation time and modification time all match, so a
    /// change to any of them makes the stored metadata's timestamp differ.
    /// </summary>
    public class AssetMetadataTimestamp : ValueObject<AssetMetadataTimestamp>
    {
        public long FileSize { get; private set; }
        public DateTime DateCreated { get; private set; }
        public DateTime DateModified { get; private set; }

        public AssetMetadataTimestamp(long fileSize, DateTime dateCreated, DateTime dateModified)
        {
            FileSize = fileSize;
            DateCreated = dateCreated;
            DateModified = dateModified;
        }
        
        protected override bool EqualsCore(AssetMetadataTimestamp other)
        {
            return
                DateCreated == other.DateCreated &&
                DateModified == other.DateModified &&
                FileSize == other.FileSize;
        }

        protected override int GetHashCodeCore()
        {
            // unchecked lets the multiplications by 397 wrap instead of throwing in a checked
            // build. With a FileSize of 1, whose hash is 1, the first step gives 1 × 397 = 397,
            // which is then XORed with the creation time's hash.
            unchecked
            {
                var hashCode = FileSize.GetHashCode();
                hashCode = (hashCode * 397) ^ DateCreated.GetHashCode();
                hashCode = (hashCode * 397) ^ DateModified.GetHashCode();
                return hashCode;
            }
        }
    }

    public class NoneAssetMetadata : AssetMetadata
    {
        public static NoneAssetMetadata Create()
        {
            return new NoneAssetMetadata();
        }

        public override AssetMetadataType Type => AssetMetadataType.None;
    }

    public class RfaAssetMetadata : AssetMetadata
    {
        public override AssetMetadataType Type => AssetMetadataType.Rfa;

        public string RevitVersion { get; set; }
        /// <summary>
        /// Not initialised here, so Families stays null until it is set.
        /// </summary>
        public RevitFamilyData[] Families { get; set; }
    }

    public class RvtAssetMetadata : AssetMetadata
    {
        public override AssetMetadataType Type => AssetMetadataType.Rvt;

        public string RevitVersion { get; set; }
    }

    public class AudioAssetMetadata : AssetMetadata
    {
        /// <summary>
        /// Gives an empty array rather than null; VideoAssetMetadata has no such factory, so its
        /// MetadataList stays null until set.
        /// </summary>
        public static AudioAssetMetadata Empty()
        {
            return new AudioAssetMetadata()
                {
                    MetadataList = new FileMetadata[0]
                };
        }

        public override AssetMetadataType Type => AssetMetadataType.Audio;

        public FileMetadata[] MetadataList { get; set; }
    }

    public class SbsarAssetMetadata : AssetMetadata
    {
        public override AssetMetadataType Type => AssetMetadataType.Sbsar;

        public string[] Presets { get; set; }
    }

    public class VideoAssetMetadata : AssetMetadata
    {
        public override AssetMetadataType Type => AssetMetadataType.Video;

        public FileMetadata[] MetadataList { get; set; }
    }

    public class ZipAssetMetadata : AssetMetadata
    {
        public override AssetMetadataType Type => AssetMetadataType.Zip;

        public List<AssetMetadata> Assets { get; set; }

        /// <summary>
        /// The parameterless constructor starts with an empty list; the other one stores the given
        /// list reference as is, null included.
        /// </summary>
        public ZipAssetMetadata()
        {
            Assets = new List<AssetMetadata>();
        }

        public ZipAssetMetadata(List<AssetMetadata> assets)
        {
            Assets = assets;
        }
    }
}
