using System;
using Connecter.Model.BusinessObjects;
using Connecter;
using Connecter.Teamwork.Items;
using System.Linq;
using System.Collections.Generic;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    // not a copy, internal services use types from this project for inter-service communication
    // if the two events diverge, split the class into more specific types

    #region Asset Preview Added
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that previews have been added to an asset in a web catalog.
    /// </summary>
    class AssetPreviewsAddedIntegrationEvent : IIntegrationEvent
    {

        /// <summary>
        /// Factory method to create an integration event for the creation of a jpegs for an asset in a web catalog
        /// </summary>
        public static AssetPreviewsAddedIntegrationEvent ForAsset(Guid webCatalogGuid, Guid assetGuid, IEnumerable<CustomPreviewData> customPreviewDataList)
        {
            // The event guid comes from the default constructor, so every call produces a distinct
            // event id. The same asset added twice gives two events, not one.
            return new AssetPreviewsAddedIntegrationEvent()
            {
                Payload = new AssetPreviewsAddedIntegrationEventPayload(webCatalogGuid.ToString(), assetGuid.ToString(),  IntegrationEventPreviewData.ForCustomPreviews(customPreviewDataList))
            };
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public AssetPreviewsAddedIntegrationEvent()
        {
            // A fresh string guid identifies this event instance. A deserialiser that uses the
            // parameterless constructor gets a new guid first, then overwrites it with the
            // serialised value through the setter.
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            // The type name is fixed per class and has no setter. It is written out so that
            // receivers, which only see plain JSON, can choose the payload type. Changing it
            // breaks downstream matching.
            get { return "AssetPreviewsAdded"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public AssetPreviewsAddedIntegrationEventPayload Payload
        {
            get; set;
        }
    }

    /// <summary>
    /// The payload has a parameterless constructor and settable properties so it can be rebuilt
    /// from JSON. Guid here is the asset guid, not the event guid.
    /// </summary>
    class AssetPreviewsAddedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public IntegrationEventPreviewData[] Previews { get; set; }

        public AssetPreviewsAddedIntegrationEventPayload()
        {

        }

        public AssetPreviewsAddedIntegrationEventPayload(string webCatalogGuid, string guid, IntegrationEventPreviewData[] previews)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
            Previews = previews;
        }
    }
    #endregion

    #region Asset Previews Removed
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that previews have been removed from an asset in a web catalog.
    /// </summary>
    class AssetPreviewsRemovedIntegrationEvent : IIntegrationEvent
    {
        public static AssetPreviewsRemovedIntegrationEvent FromEvent(Guid webCatalogGuid, ItemPreviewsRemovedWorkspaceEvent evnt)
        {
            return new AssetPreviewsRemovedIntegrationEvent()
            {
                Payload = new AssetPreviewsRemovedIntegrationEventPayload(webCatalogGuid.ToString(), evnt.ItemGuid, evnt.Previews.Select(p => new AssetPreviewsRemovedIntegrationEventPreviewData(p.Guid)).ToArray())

            };
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public AssetPreviewsRemovedIntegrationEvent()
        {
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            get { return "AssetPreviewsRemoved"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public AssetPreviewsRemovedIntegrationEventPayload Payload
        {
            get; set;
        }
    }

    class AssetPreviewsRemovedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public AssetPreviewsRemovedIntegrationEventPreviewData[] Previews { get; set; }

        public AssetPreviewsRemovedIntegrationEventPayload()
        {

        }

        public AssetPreviewsRemovedIntegrationEventPayload(string webCatalogGuid, string guid, AssetPreviewsRemovedIntegrationEventPreviewData[] previews)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
            Previews = previews;
        }
    }

    class AssetPreviewsRemovedIntegrationEventPreviewData
    {
        public string Guid { get; set; }

        public AssetPreviewsRemovedIntegrationEventPreviewData()
        {

        }

        public AssetPreviewsRemovedIntegrationEventPreviewData(string guid)
        {
            Guid = guid;
        }

    }

    #endregion

    /// <summary>
    /// This is an integration event announcing that the previews of an asset in a web catalog have
    /// been reordered. It follows the same Guid/Type/Payload shape as the other events.
    /// </summary>
    class AssetPreviewsOrderingChangedIntegrationEvent  : IIntegrationEvent
    {
        public static AssetPreviewsOrderingChangedIntegrationEvent Create(Guid webCatalogGuid, ItemPreviewsOrderingChangedWorkspaceEvent evnt)
        {
            return new AssetPreviewsOrderingChangedIntegrationEvent()
            {
                Payload = new AssetPreviewsOrderingChangedIntegrationEventPayload(webCatalogGuid.ToString(), evnt.ItemGuid, IntegrationEventPreviewPositionChangeData.Create(evnt.Changes))
            };
        }

        public AssetPreviewsOrderingChangedIntegrationEvent()
        {
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            get { return "AssetPreviewsOrderingChanged"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public AssetPreviewsOrderingChangedIntegrationEventPayload Payload
        {
            get;
            set;
        }
    }

    class AssetPreviewsOrderingChangedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public IntegrationEventPreviewPositionChangeData[] Previews { get; set; }

        public AssetPreviewsOrderingChangedIntegrationEventPayload()
        { }

        /// <summary>
        /// The second argument is the asset guid and is stored in Guid.
        /// </summary>
        public AssetPreviewsOrderingChangedIntegrationEventPayload(string webCatalogGUid, string assetGuid, 
            IntegrationEventPreviewPositionChangeData[] previews)
        {
            WebCatalogGuid = webCatalogGUid;
            Guid = assetGuid;
            Previews = previews;
        }
    }

    /// <summary>
    /// Class representing both a change in preview ordering and a different position (index, zero based)
    /// Integration event format for Connecter.PreviewPositionChange
    /// </summary>
    class IntegrationEventPreviewPositionChangeData
    {
        public static IntegrationEventPreviewPositionChangeData[] Create(PreviewPositionChange[] previewsPositionChangeList)
        {
            // Entries are sorted by new position before conversion, so receivers get the previews
            // in their final order, lowest index first. OrderBy is a stable sort, so entries with
            // the same NewPosition keep their input order. A null array throws here rather than
            // giving an empty result.
            return previewsPositionChangeList.OrderBy((d) => d.NewPosition)
                .Select((d) => new IntegrationEventPreviewPositionChangeData(d.PreviewGuid, d.NewPosition)).ToArray();
        }

        /// <summary>
        /// The guid of the preview whose index changes
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The new index of the preview
        /// </summary>
        public int NewIndex { get; set; }

        public IntegrationEventPreviewPositionChangeData() { }

        /// <summary>
        /// newIndex is zero-based. For example, moving a preview to the front gives 0.
        /// </summary>
        public IntegrationEventPreviewPositionChangeData(string guid, int newIndex)
        {
            Guid = guid;
            NewIndex = newIndex;
        }
    }

    // not a copy, internal services use types from this project for inter-service communication
    // if the two events diverge, split the class into more specific types
    #region Tag Added
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that a tag has been created in the model and the parent tag under which the tag has been created.
    /// </summary>
    class TagAddedIntegrationEvent : IIntegrationEvent
    {
        public static TagAddedIntegrationEvent ForTag(Guid webCatalogGuid, ITag tag)
        {
            // A root tag has no parent, so ParentGuid is sent as an empty string rather than null.
            // The field is always present in the serialised payload.
            return new TagAddedIntegrationEvent(webCatalogGuid.ToString(), tag.Guid.ToString(), 
                tag.Parent == null ? string.Empty : tag.Parent.Guid.ToString(), tag.Name);
        }

        public static TagAddedIntegrationEvent FromEvent(Guid webCatalogGuid, CategoryAddedWorkspaceEvent evnt)
        {
            // Unlike ForTag, the parent guid is passed through exactly as the workspace event
            // carries it, with no root-tag substitution.
            return new TagAddedIntegrationEvent(webCatalogGuid.ToString(), evnt.CategoryGuid, 
                evnt.ParentGuid, evnt.Name);
        }

        /// <summary>
        /// This parameterless constructor does not assign an event guid. Guid and Payload stay null
        /// until they are set, for example by deserialisation. This differs from the asset events,
        /// whose default constructors assign a guid.
        /// </summary>
        public TagAddedIntegrationEvent()
        { }

		/// <summary>
		/// The constructor is private, so code outside this class builds tag-added events only
		/// through ForTag or FromEvent.
		/// </summary>
		private TagAddedIntegrationEvent(string webCatalogGuid, string tagGuid, string parentTagGuid, string tagName)
        {
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
            // The event guid and the payload are set together here. Guid identifies the event,
            // while the payload's Guid identifies the tag.
            Payload = new TagAddedIntegrationEventPayload(webCatalogGuid, tagGuid, parentTagGuid, tagName);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type 
        {
            get { return "TagAdded"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public TagAddedIntegrationEventPayload Payload
        {
            get; set;
        }
    }

    class TagAddedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public string ParentGuid { get; set; }
        public string Name { get; set; }

        public TagAddedIntegrationEventPayload()
        { }

        public TagAddedIntegrationEventPayload(string webCatalogGuid, string guid, string parentGuid, string name)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
            ParentGuid = parentGuid;
            Name = name;
        }
    }
    #endregion

    #region Tag Moved
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that a tag has been moved in the model and the new parent tag under which the tag resides.
    /// </summary>
    class TagMovedIntegrationEvent : IIntegrationEvent
    {
        public static TagMovedIntegrationEvent FromEvent(Guid webCatalogGuid, CategoryMovedWorkspaceEvent evnt)
        {
            return new TagMovedIntegrationEvent(webCatalogGuid.ToString(), evnt.CategoryGuid, evnt.ParentGuid);
        }

        /// <summary>
        /// As with TagAdded, this constructor leaves Guid and Payload unset.
        /// </summary>
        public TagMovedIntegrationEvent()
        { }

		public TagMovedIntegrationEvent(string webCatalogGuid, string tagGuid, string parentTagGuid)
        {
            // A new event id is assigned for each move. ParentGuid in the payload names the new
            // parent.
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
            Payload = new TagMovedIntegrationEventPayload( webCatalogGuid, tagGuid, parentTagGuid);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            // The wire type name differs from the class name. Receivers match on
            // "TagParentChanged", so renaming the class does not change the contract, but changing
            // this string does.
            get { return "TagParentChanged"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public TagMovedIntegrationEventPayload Payload
        {
            get; set;
        }
    }

    class TagMovedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public string ParentGuid { get; set; }

        public TagMovedIntegrationEventPayload()
        {

        }
        public TagMovedIntegrationEventPayload(string webCatalogGuid, string guid, string parentGuid)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
            ParentGuid = parentGuid;
        }
    }
    #endregion

    #region Tag Name Changed
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that a tag has had its name changed.
    /// </summary>
    class TagNameChangedIntegrationEvent : IIntegrationEvent
    {
        public static TagNameChangedIntegrationEvent FromEvent(Guid webCatalogGuid, CategoryChangedWorkspaceEvent evnt)
        {
            // The category's changed property value is taken as the new tag name. This factory
            // does not check which property changed.
            return new TagNameChangedIntegrationEvent(webCatalogGuid.ToString(), evnt.CategoryGuid, evnt.PropertyValue);
        }

        /// <summary>
        /// This parameterless constructor leaves Guid and Payload unset.
        /// </summary>
        public TagNameChangedIntegrationEvent()
        { }

		public TagNameChangedIntegrationEvent(string webCatalogGuid, string tagGuid, string tagNewName)
        {
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
            Payload = new TagNameChangedIntegrationEventPayload(webCatalogGuid, tagGuid, tagNewName);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            get { return "TagNameChanged"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public TagNameChangedIntegrationEventPayload Payload
        {
            get; set;
        }
    }

    class TagNameChangedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public string NewName { get; set; }

        public TagNameChangedIntegrationEventPayload()
        { }

        public TagNameChangedIntegrationEventPayload(string webCatalogGuid, string guid, string newName)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
            NewName = newName;
        }
    }
    #endregion

    #region Tag Removed
    /// <summary>
    /// An integration event that is passed from the WebCatalogEventDispatcher service to downstream services. 
    /// The event communicates the fact that a tag has been removed in the model.
    /// </summary>
    class TagRemovedIntegrationEvent : IIntegrationEvent
    {
        public static TagRemovedIntegrationEvent FromEvent(Guid webCatalogGuid, CategoryRemovedWorkspaceEvent evnt)
        {
            return new TagRemovedIntegrationEvent(webCatalogGuid.ToString(), evnt.CategoryGuid);
        }

        /// <summary>
        /// This parameterless constructor leaves Guid and Payload unset.
        /// </summary>
        public TagRemovedIntegrationEvent()
        { }

		public TagRemovedIntegrationEvent(string webCatalogGuid, string tagGuid)
        {
            // Only the tag guid is sent, and nothing about the tag's children is included.
            Guid = Connecter.GuidGenerator.NewStringGuid(false);
            Payload = new TagRemovedIntegrationEventPayload(webCatalogGuid, tagGuid);
        }

        /// <summary>
        /// The guid of the event
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// The type of the event, which is used to help JSON "desrialisation", i.e. vanilla JSON doesn't know anything about types
        /// </summary>
        public string Type
        {
            get { return "TagRemoved"; }
        }

        /// <summary>
        /// The event specific properties
        /// </summary>
        public TagRemovedIntegrationEventPayload Payload
        {
            get; set;
        }
    }


    /// <summary>
    /// The specific paload for the TagRemovedIntegrationEvent.
    /// </summary>
    class TagRemovedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }

        public TagRemovedIntegrationEventPayload()
        {

        }

        public TagRemovedIntegrationEventPayload(string webCatalogGuid, string guid)
        {
            WebCatalogGuid = webCatalogGuid;
            Guid = guid;
        }
    }
    #endregion

}
