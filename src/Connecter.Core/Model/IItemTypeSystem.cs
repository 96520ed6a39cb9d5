/*
 * Holds the item types, their extensions and which of them are active, with events for changes to
 * the global type list, a type's extensions and a type's active state. Changes go through
 * ChangeIsActiveState, SetActiveExtensions and SetCustomExtensions. CreateTypeResolver hands out a
 * resolver for lookups.
 */
using System;
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;

namespace Connecter.Model
{
    public interface IItemTypeSystem
    {
        /// <summary>
        /// A single string, unlike ActiveExtensions, which is a typed list.
        /// </summary>
        string GlobalFileTypesList { get; }

        IReadOnlyList<FileExtension> ActiveExtensions { get; }

        IReadOnlyList<ItemType> ItemTypes { get; }

        ItemType ModelItemType { get; }
        ItemType MaterialItemType { get; }
        ItemType ImageItemType { get; }
        ItemType VideoItemType { get; }
        ItemType OtherItemType { get; }
        ItemType AudioItemType { get; }
        ItemType BIMItemType { get; }
        ItemType CADItemType { get; }
        ItemType ScriptItemType { get; }
        ItemType UnknownItemType { get; }

        /// <summary>
        /// The extensions (as text) of the model, material, image, video and other item types, read
        /// by the type resolver and the by-type items filters.
        /// </summary>
        IEnumerable<string> ModelFileExtensions { get; }
        IEnumerable<string> MaterialFileExtensions { get; }
        IEnumerable<string> ImageFileExtensions { get; }
        IEnumerable<string> VideoFileExtensions { get; }
        IEnumerable<string> OtherFileExtensions { get; }

        event EventHandler GlobalFileTypesListChanged;
        /// <summary>
        /// Carries the ItemTypeID whose extensions changed, while the active-state event carries
        /// the ItemType itself.
        /// </summary>
        event SingleValueArgsEventHandler<ItemTypeID> ItemTypeExtensionsChanged;
        event SingleValueArgsEventHandler<ItemType> ItemTypeIsActiveStateChanged;

        void ChangeIsActiveState(ItemType itemType, bool isActive); 
        void SetActiveExtensions(IEnumerable<FileExtension> fileExtensions);
        /// <summary>
        /// Takes a read-only list, so one type's custom extensions are passed as a whole.
        /// </summary>
        void SetCustomExtensions(ItemType itemType, IReadOnlyList<FileExtension> fileExtensions);

        IItemTypeResolver CreateTypeResolver();
    }
}
