/*
 * Declares the read side of a catalogued file item: identity by ID and Guid, file path parts,
 * rating and description, preview state, flags, tags, versions, format data and external
 * properties. It inherits preview access, custom properties, notification both before and after a
 * change, and equality with other IBaseItem instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
    public interface IBaseItem : IContainsPreviews, INotifyPropertyChanging, INotifyPropertyChanged, IContainCustomProperties, IEquatable<IBaseItem>
    {
        long ID { get; }
        Guid Guid { get; }

        FilePath FilePath { get; }
        FileName FileName { get; }
        FileExtension Extension { get; }
        DirectoryPath DirectoryPath { get; }

        ItemRating ItemRating { get; }
        string Description { get; }
        int CustomPreviewsCount { get; }
        /// <summary>
        /// PreviewsState is a flags value, so test individual bits rather than comparing the whole
        /// value for equality.
        /// </summary>
        ItemPreviewsState PreviewsState { get; }
        NativePreviewState NativePreviewState { get; }
        INativeImagePreview NativePreview { get; }
        
        bool IsHidden { get; }
        bool IsStarred { get; }
        bool IsCatalogued { get; }        
        bool IsFileMissingInFS { get; }

        bool HasTags { get; }
        bool HasFeedback { get; }
        int TagsCount { get; }
        IEnumerable<ITag> Tags { get; }

        IEnumerable<IVersionDetails> Versions { get; }
        FileFormatData FileFormatData { get; }

        FileDescription FileDescription { get; }

        ExternalPropertiesCollection ExternalProperties { get; }

        IEnumerable<ITag> GetTags();
        IEnumerable<IItemPreview> GetPreviews();
        IEnumerable<IVersionDetails> GetVersions();
    }
}
