/*
 * A metadata row for one asset path, with its type, size, creation and modification ticks,
 * serialized data and thumbnail location. GetTimestamp turns the stored size and tick values into
 * an AssetMetadataTimestamp.
 */
using System;
using Connecter.Model.Items;

namespace Connecter.Teamwork.DataAccess
{
    internal class MetadataEntity
    {
        public long ID { get; set; }

        public AssetMetadataType Type { get; set; }

        public string FullPath { get; set; }

        public long FileSize { get; set; }

        public long DateCreated { get; set; }

        public long DateModified { get; set; }

        public string Data { get; set; }

        public string ThumbnailLocation { get; set; }

        /// <summary>
        /// Entity Framework needs a parameterless constructor to materialize rows.
        /// </summary>
        public MetadataEntity() { }

        /// <summary>
        /// ID is not set here, so it stays 0 until something assigns it.
        /// </summary>
        public MetadataEntity(string fullPath, AssetMetadataType type, long fileSize, long dateCreated, long dateModified, string data, string thumbnailLocation)
        {
            FullPath = fullPath;
            Data = data;
            Type = type;
            FileSize = fileSize;
            DateCreated = dateCreated;
            DateModified = dateModified;
            ThumbnailLocation = thumbnailLocation;
        }

        public AssetMetadataTimestamp GetTimestamp()
        {
            return new AssetMetadataTimestamp(FileSize, DateCreated.ToDateTime(), DateModified.ToDateTime());
        }
    }

    /// <summary>
    /// The entity keeps its dates as DateTime.Ticks (see AssetMetadataStorage.StoreAsync).
    /// </summary>
    internal static class MetadataEntityTicksExtensions
    {
        /// <summary>
        /// new DateTime(long) gives a value of kind Unspecified and throws
        /// ArgumentOutOfRangeException for ticks outside the DateTime range.
        /// </summary>
        public static DateTime ToDateTime(this long ticks)
        {
            return new DateTime(ticks);
        }
    }
}
