/*
 * Immutable holders for cached per-file data: materials of a material file, a validity flag paired
 * with data, a file-format version, Revit family types, family details and type thumbnails. Each
 * is tied to a FileIdentity so it can be matched against the file it came from. Most classes hide
 * their constructor and offer one static factory for the cached case plus one shared NotCached
 * instance. Each NotCached instance carries a FileIdentity built from zero, DateTime.MinValue and
 * an empty string. The file also defines a domain event that carries item-attribute path changes.
 */
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Connecter.Model;
using Connecter.IO;

namespace Connecter.DataAccess
{
    /// <summary>
    /// Pairs a file's path and identity with the materials read from it; the constructor stores the
    /// materials reference as passed, so a lazily evaluated sequence runs each time it is
    /// enumerated.
    /// </summary>
    public class CachedMatFileInfo
    {
        public FilePath FilePath { get; private set; }

        public FileIdentity FileIdentity { get; private set; }

        public IEnumerable<MaxMaterialInfo> Materials { get; private set; }

        public CachedMatFileInfo(FilePath filePath, FileIdentity fileIdentity, IEnumerable<MaxMaterialInfo> materials)
        {
            FilePath = filePath;
            FileIdentity = fileIdentity;
            Materials = materials;
        }
    }

    /// <summary>
    /// The validity flag and the data are set independently by the caller; nothing here checks that
    /// Data is meaningful when IsValidCacheObject is false.
    /// </summary>
    public class RevitCachedFileInfo<TData>
    {
        public bool IsValidCacheObject { get; private set; }
        public TData Data { get; private set; }

        public RevitCachedFileInfo(bool isValidCacheObject, TData data)
        {
            IsValidCacheObject = isValidCacheObject;
            Data = data;
        }
    }

    /// <summary>
    /// HasCachedVersion is true only for instances built by WithVersion; the NotCached instance
    /// leaves it false and Version null.
    /// </summary>
    public class CachedFileFormatData
    {
        public string Version { get; private set; }

        public bool HasCachedVersion { get; private set; }

        public FileIdentity FileIdentity { get; private set; }

        /// <summary>
        /// The private constructor limits instances to WithVersion and the NotCached field.
        /// </summary>
        private CachedFileFormatData()
        {
        }

        public static CachedFileFormatData WithVersion(string version, FileIdentity fileIdentity)
        {
            return new CachedFileFormatData
            {
                Version = version,
                HasCachedVersion = true,
                FileIdentity = fileIdentity
            };
        }

        /// <summary>
        /// One shared instance for every miss; its Version stays null and HasCachedVersion keeps
        /// its default of false.
        /// </summary>
        public static readonly CachedFileFormatData NotCached = new CachedFileFormatData()
        {
            FileIdentity = new FileIdentity(0, DateTime.MinValue, string.Empty)
        };
    }

    /// <summary>
    /// There is no flag here, so a miss is recognised by the NotCached instance, whose FamilyTypes
    /// is null.
    /// </summary>
    public class RevitCachedFamilyTypesData
    {
        public IEnumerable<RevitFamilyData> FamilyTypes { get; private set; }

        public FileIdentity FileIdentity { get; private set; }

        private RevitCachedFamilyTypesData()
        {
        }

        public static RevitCachedFamilyTypesData WithFamilyTypes(IEnumerable<RevitFamilyData> familyTypes, FileIdentity fileIdentity)
        {
            return new RevitCachedFamilyTypesData()
            {
                FileIdentity = fileIdentity,
                FamilyTypes = familyTypes
            };
        }

        /// <summary>
        /// FamilyTypes is not set, so it stays null on this shared instance.
        /// </summary>
        public static readonly RevitCachedFamilyTypesData NotCached = new RevitCachedFamilyTypesData()
        {
            FileIdentity = new FileIdentity(0, DateTime.MinValue, String.Empty)
        };
    }

    public class RevitCachedFamilyDetails
    {
        /// <summary>
        /// FamilyDetails is left null on this shared miss instance; only WithFamilyDetails fills
        /// it.
        /// </summary>
        public static readonly RevitCachedFamilyDetails NotCached = new RevitCachedFamilyDetails()
        {
            FileIdentity = new FileIdentity(0, DateTime.MinValue, String.Empty)
        };

        public static RevitCachedFamilyDetails WithFamilyDetails(RevitFamilyDetails familyDetails, FileIdentity fileIdentity)
        {
            return new RevitCachedFamilyDetails()
            {
                FileIdentity = fileIdentity,
                FamilyDetails = familyDetails
            };
        }

        public RevitFamilyDetails FamilyDetails { get; private set; }

        public FileIdentity FileIdentity { get; private set; }

        private RevitCachedFamilyDetails()
        {
        }
    }

    public class RevitCachedFamilyTypesThumbnailsData
    {
        /// <summary>
        /// Unlike the other NotCached instances, Previews is set to an empty sequence rather than
        /// null, so it can be enumerated without a null check.
        /// </summary>
        public static readonly RevitCachedFamilyTypesThumbnailsData NotCached = new RevitCachedFamilyTypesThumbnailsData()
        {
            FileIdentity = new FileIdentity(0, DateTime.MinValue, String.Empty),
            Previews = Enumerable.Empty<FamilyPreviewData>()
        };

        public static RevitCachedFamilyTypesThumbnailsData WithPreviews(FileIdentity fileIdentity, IEnumerable<FamilyPreviewData> previews)
        {
            return new RevitCachedFamilyTypesThumbnailsData()
            {
                Previews = previews,
                FileIdentity = fileIdentity
            };
        }

        public FileIdentity FileIdentity { get; private set; }
        public IEnumerable<FamilyPreviewData> Previews { get; private set; }

        private RevitCachedFamilyTypesThumbnailsData()
        {
        }
    }

    /// <summary>
    /// Each change pairs an attribute with the path it had before it was moved.
    /// </summary>
    public class ItemAttributeFullPathChangedEvent : IDomainEvent
    {
        public IEnumerable<Model.BusinessObjects.ItemAttributePathChange> Changes { get; private set; }

        public ItemAttributeFullPathChangedEvent(IEnumerable<Model.BusinessObjects.ItemAttributePathChange> changes)
        {
            Changes = changes;
        }
    }
}
